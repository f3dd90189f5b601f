/// <summary>
/// Groups string constants for tangible data, animations, sounds, puzzle pins and action custom
/// data.
/// </summary>
public static class Strings
{
	public static class Tangible
	{
		/// <summary>
		/// The ammo-type key, followed by projectile identifiers.
		/// </summary>
		public const string ammoType            = "AMMO_TYPE";
		public const string proj_pulse          = "proj_pulse";
		public const string proj_buckshot       = "proj_buckshot";
		public const string proj_kinetic        = "proj_kinetic";
		public const string proj_fuel           = "proj_fuel";
		public const string proj_charge         = "proj_charge";
		public const string proj_alpha_spitter  = "proj_alpha_spitter";
	}

	public static class Animation
	{
		/// <summary>
		/// Same value as PlayerAnimations.Run and SkidRight.
		/// </summary>
		public const string walk   = "walk";
		public const string attack = "attack";
	}

	public static class Sounds
	{
		public const string flutter = "flutter";
	}

	// pins of the and gate
	public static class Puzzle
	{
		public const string input_a = "InputA";
		public const string input_b = "InputB";
		public const string output  = "Output";
	}

	// custom data of the actions
	public static class Action
	{
		/// <summary>
		/// Constant names differ from the stored keys: this one reads "range".
		/// </summary>
		public const string custom_data_aoe_range                   = "range";
		public const string custom_data_previous_hate_reduce_amount = "hateReduceAmount";
		public const string energy_drain                            = "energyDrainAmount";
	}
}
