// link names of the logic gates' pins
public static class GatePin
{
	public const string Input_1  = "Input1";
	public const string Input_2  = "Input2";
	public const string Input_3  = "Input3";
	/// <summary>
	/// Unlike the inputs, the output's link name carries no number.
	/// </summary>
	public const string Output_1 = "Output";
}
