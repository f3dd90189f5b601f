// the JSON field names TangibleData reads, and the words of its tooltips
public static class TangibleStrings
{
	/// <summary>
	/// The constant is named guid, but the JSON field it names is guidstring.
	/// </summary>
	public const string guid            = "guidstring";
	public const string type            = "type";
	public const string isUnique        = "isUnique";
	public const string random_names    = "random_names";
	public const string name            = "name";
	public const string desc            = "desc";
	public const string icon            = "icon";
	public const string asset           = "asset";
	public const string behaviour       = "behaviour";
	public const string product         = "product";
	public const string maxStack        = "maxStack";
	public const string rank            = "rank";
	public const string tier            = "tier";
	public const string salvageQuality  = "salvageQuality";
	public const string starter         = "starter";
	public const string itemDefine      = "itemDefine";
	public const string refinedGUID     = "refinedGUID";
	public const string deathProof      = "deathProof";
	public const string custom          = "custom";
	public const string coreFields      = "coreFields";
	public const string tag             = "tag";
	public const string weight          = "weight";
	public const string resources       = "resources";
	/// <summary>
	/// Mind the case: require is lowercase and Upgrade is capitalised; keep both as they are.
	/// </summary>
	public const string requirePrefix   = "require";
	public const string upgradePostfix  = "Upgrade";
	public const string outfitGUID      = "outfitGUID";
	public const string metaStats       = "metaStats";
	public const string noDrop          = "noDrop";
	public const string x               = "x";
	public const string y               = "y";
	public const string r               = "r";
	public const string g               = "g";
	public const string b               = "b";
	public const string a               = "a";
	public const string fps             = "fps";
	public const string frames          = "frames";
	public const string loop            = "loop";

	/// <summary>
	/// These carry their own spaces and punctuation, so joining them to other text needs no
	/// separators.
	/// </summary>
	public const string misconfigured   = "Misconfigured tangible ";
	public const string inColon         = " in ";
	public const string typeColon       = ": ";
	public const string cantBeConverted = " can't be converted to ";
	/// <summary>
	/// Charges is capitalised while count is not; keep the case as written.
	/// </summary>
	public const string charges         = "Charges";
	public const string count           = "count";
	public const string breakLine       = "<br>";
	/// <summary>
	/// Each colour tag opened with one of these needs endColor after the coloured text.
	/// </summary>
	public const string textRed         = "<color=red>";
	public const string textBlue        = "<color=blue>";
	public const string endColor        = "</color>";
	public const string commaSpace      = ", ";
	public const string noDropCap       = "NO DROP";
	public const string noIcon          = "default";
}
