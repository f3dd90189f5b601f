//============================================
// enums
//============================================
public enum WorldPlacementRule
{
	/// <summary>
	/// Invalid is 0, the default; Count is 5, one past Float.
	/// </summary>
	Invalid = 0,
	Middle = 1,
	Top = 2,
	Inside = 3,
	Float = 4,
	Count = 5
}
