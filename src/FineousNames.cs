// names Fineous, his mount and his quests use
public static class F
{
	// FindNPCQuest: sent to the npc when the search starts and ends
	public const string D      = "Depart";
	public const string A      = "Return";

	// Fineous
	public const string as221  = "fineous_shot";
	public const string as222  = "fineous_home";
	public const string q1     = "idle";
	public const string q2     = "talk";
	public const string as223  = "attack";
	public const string as224  = "idle";

	// FineousQuest4 chit chat
	public const string df     = "Stay close.";
	public const string bi     = "This way.";
	public const string as225  = "Not far now.";
	public const string as226  = "Watch out for the creatures.";
	public const string as227  = "Almost there.";
	public const string as228  = "Keep up!";
	public const string as229  = "Are you still there?";

	// FineousSaveGilbertQuest
	public const string v      = "Target";
	public const string cs200  = "Time";
	public const string dv     = "fineous_save_gilbert_done";

	// Fineousmount
	public const string as244  = "pos";
	public const string as245  = "posFlipped";
	public const string as246  = "pivotX";
	public const string as247  = "pickData";
	public const string as248  = "turretAnim";
	public const string as249  = "beamLength";
	public const string as250  = "f3mpickcut";
	public const string as251  = "vehicle-firing";
	public const string as252  = "laser_loop";
	public const string as253  = "vehicle-unmounted";
	public const string as254  = "vehicle-mounted";
	public const string as255  = "laser_pink";
}
