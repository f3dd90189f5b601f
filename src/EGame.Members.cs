using Jurassic;

// the part of EGame its callers use that EGame.cs doesn't hold
public partial class EGame
{
	public const ushort OVERWORLD_ID = 3;
	public const string TUTORIAL_WORLD_NAME = "Tutorial1_Dungeon";

	public static EGame instance { get { return i; } }

	public EGame()
	{
		overWorldTiles = new Tile[worldHeight, worldWidth];
		players = new PlayerEntity[1];
		javaEngine = new ScriptEngine();
	}

	// Tamper check. How the original build computed its answer is not in the source, so this build
	// cannot vouch for itself: it answers nothing and the game runs with puppetError set.
	private string pupetCheck()
	{
		return string.Empty;
	}
}
