/// <summary>
/// Byte identifiers, numbered 1 to 28, that name each kind of network subject. EoSEntity's virtual
/// SubjectTypeID returns UNDEFINED_EOS_ENTITY by default, so a subclass that is to be told apart
/// over the network has to override it to return one of the other values. Each value is at most 28,
/// so every one fits in the byte type these constants use.
/// </summary>
public class EOSNetSubjectID
{	
	public const byte PLAYER_LINK           = 1;
	public const byte WORLD_CHUNK           = 2;
	public const byte GAME_STATE            = 3;
	public const byte UNDEFINED_EOS_ENTITY  = 4;
	public const byte PLAYER_ENTITY         = 5;
	public const byte CREATURE_ENTITY       = 6;
	public const byte CHAT_NET              = 7;
	public const byte ITEM_DATABASE         = 8;
	public const byte SACK_NET              = 9;
	public const byte UPGRADE_NET           = 10;
	public const byte WORLD_ITEM            = 11;
	public const byte DEPLOYABLE            = 12;
	public const byte WORLD_NET             = 13;
	public const byte PIOS_MANAGER          = 14;
	public const byte RIFT                  = 15;
	public const byte RAID                  = 16;
	public const byte DRONE_ENTITY          = 17;
	public const byte WORLD_EVENT           = 18;
	public const byte QUESTS                = 19;
	public const byte VEHICLE_ENTITY        = 20;
	public const byte UNIVERSAL_PLACEABLES  = 21;
	public const byte BILLBOARD             = 22;
	public const byte NPC                   = 23;
	public const byte CONVERSATION          = 24;
	public const byte PORTAL                = 25;
	public const byte NPCMANAGER            = 26;
	public const byte PARTY                 = 27;
	public const byte PREDEFINED_EVENT      = 28;
}
