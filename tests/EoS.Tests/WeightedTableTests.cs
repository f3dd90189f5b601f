using Xunit;

public class WeightedTableTests
{
	[Fact]
	public void GetSkipsZeroWeightsAndRefusesPastCapacity()
	{
		var table = new WeightedTable<string>(3);
		Assert.True(table.AddEntry("never", 0));
		Assert.True(table.AddEntry("always", 5));
		Assert.True(table.AddEntry("zero", 0));
		// the zero-weight entries still fill the capacity of 3, but no draw ever picks them
		Assert.False(table.AddEntry("extra", 1));
		Assert.Equal(5, table.SumOfWeights);
		for (int i = 0; i < 50; i++)
			Assert.Equal("always", table.Get());
	}
}
