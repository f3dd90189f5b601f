using Xunit;

public class TangibleJsonTests
{
	[Fact]
	public void DatabaseParsesATangibleIntoItsClass()
	{
		var db = new TangibleDatabase();
		// the type field picks HairColorData, and the resources array lands in resourceTypes
		db.loadTangibles(new[] { "{\"guidstring\":\"red\",\"type\":\"hairColor\",\"name\":\"Red\",\"tier\":2,\"starter\":true,\"resources\":[\"ore\"],\"hue\":0.5,\"saturation\":1,\"priority\":3}" }, () => { });
		HairColorData red = db.getTangible<HairColorData>("red");
		Assert.Equal(("Red", 2, true, "ore", 0.5f, 1f, 3), (red.name, red.tier, red.starter, red.resourceTypes[0], red.hue, red.saturation, red.priority));
	}
}
