using System;

public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("EoS start: would create uSystem (netClass ENet, gameClass EGame) and run the frame loop with: " + string.Join(" ", args));
		return 0;
	}
}
