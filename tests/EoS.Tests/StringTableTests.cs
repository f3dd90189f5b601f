using LitJson;
using Xunit;

// f.S.A.jn's strings (src/f/S/strings.tsv, embedded by build/StringTable) as first-commit code reads them
public class StringTableTests
{
	[Fact]
	public void CreatureFactoryFindsTheCreatureClasses()
	{
		// the class is found by its name alone
		Assert.IsType<ConversationGround>(new CreatureFactory().CreateScriptBehaviour("ConversationGround"));
	}

	[Fact]
	public void CryopodDataReadsItsJsonFields()
	{
		var data = new CryopodData(JsonMapper.ToObject("{\"maxCryorods\":3,\"rechargeTime\":600,\"restoreHealthPercent\":0.5,\"staticEffect\":\"Warm\"}"));
		Assert.Equal(3, data.maxCryorods);
		Assert.Equal(600, data.rechargeTime);
		Assert.Equal(0.5f, data.restoreHealthPercent);
		Assert.Equal("Warm", data.staticEffect);
	}
}
