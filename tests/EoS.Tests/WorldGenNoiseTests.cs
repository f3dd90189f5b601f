using Xunit;

public class WorldGenNoiseTests
{
	static string Pattern(int seed)
	{
		var growth = new GrowthPattern();
		growth.Setup(seed);
		var s = new System.Text.StringBuilder();
		// the 64 by 64 samples are one string, so two seeds compare in one assertion
		for (int x = 0; x < 64; x++)
			for (int y = 0; y < 64; y++)
				s.Append(growth.Sample(x, y, 0f) ? '#' : '.');
		return s.ToString();
	}

	[Fact]
	public void FormationGrowthIsFixedBySeed()
	{
		string a = Pattern(1234);
		Assert.Equal(a, Pattern(1234));
		Assert.NotEqual(a, Pattern(99));
		// both marks appear, so the pattern is neither all solid nor all empty
		Assert.Contains('#', a);
		Assert.Contains('.', a);
	}
}
