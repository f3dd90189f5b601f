// names Fineous, his mount and his quests use
public static class FineousNames
{
	// FindNPCQuest: sent to the npc when the search starts and ends
	public const string Depart = "Depart";
	public const string Return = "Return";

	// Fineous
	public const string FineousShot = "fineous_shot";
	public const string FineousHome = "fineous_home";
	public const string IdleAnim = "idle";
	public const string TalkAnim = "talk";
	public const string AttackAnim = "attack";
	/// <summary>
	/// Same string as IdleAnim, so both name one animation until either is changed.
	/// </summary>
	public const string Quest4IdleAnim = "idle";

	// FineousQuest4 chit chat
	public const string StayClose = "Stay close.";
	public const string ThisWay = "This way.";
	public const string NotFarNow = "Not far now.";
	public const string WatchOutForCreatures = "Watch out for the creatures.";
	public const string AlmostThere = "Almost there.";
	public const string KeepUp = "Keep up!";
	public const string AreYouStillThere = "Are you still there?";

	// FineousSaveGilbertQuest
	public const string TargetKey = "Target";
	public const string TimeKey = "Time";
	public const string SaveGilbertDone = "fineous_save_gilbert_done";

	// Fineousmount
	public const string TurretPos = "pos";
	public const string TurretPosFlipped = "posFlipped";
	public const string PivotX = "pivotX";
	public const string PickData = "pickData";
	public const string TurretAnim = "turretAnim";
	public const string BeamLength = "beamLength";
	public const string DefaultPick = "f3mpickcut";
	/// <summary>
	/// The vehicle- names are hyphenated while the laser_ names use underscores; keep each
	/// spelling.
	/// </summary>
	public const string VehicleFiring = "vehicle-firing";
	public const string LaserLoop = "laser_loop";
	public const string VehicleUnmounted = "vehicle-unmounted";
	public const string VehicleMounted = "vehicle-mounted";
	public const string LaserPink = "laser_pink";
}
