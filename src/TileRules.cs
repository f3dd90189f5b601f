using System.Collections.Generic;
using UnityEngine;

public class TileRules
{
    /// <summary>
    /// Indexed by the TerrainType value, so entries must follow the enum order. The comment after
    /// each entry names the tile it colours. GetColor falls back to magenta past the end of this
    /// table.
    /// </summary>
    private static Color32[] tileColor = new Color32[]
    {
        XKCDColors.LightGreyBlue, // Sky
		XKCDColors.Dirt, // Dirt
		XKCDColors.GreyBrown, // Stone
		XKCDColors.IceBlue, // Intangible Ice
		XKCDColors.Mud, // Mud
		XKCDColors.Clay, // Clay
		XKCDColors.Green, // Grass
		XKCDColors.Purple, // Hero Soil
		XKCDColors.Silver, // Iron Rock
		XKCDColors.Gold, // Gold Rock
		XKCDColors.RadioactiveGreen, // Green Amethyst
		XKCDColors.Amethyst, // Amethyst
		XKCDColors.GreenishTurquoise, // Tin Rock
		XKCDColors.OffWhite, // Lead Rock
		XKCDColors.Grey, // Bluegrey Chalky Rock
		XKCDColors.AquaBlue, // Teal Rock
		XKCDColors.BrownishGrey, // Cobble Stone
		XKCDColors.RedBrown, // Chestnut Rock
		XKCDColors.Green_Blue, // Green Turquoise
		XKCDColors.Purple_Blue, // Lapis Lazuli
		XKCDColors.LightGrey, // Platinum Rock
		XKCDColors.Golden, // Yellow Amber
		XKCDColors.GreenBrown, // Burdock
		XKCDColors.PinkPurple, // Wild Orchid
		XKCDColors.PaleTeal, // Nephrite
		XKCDColors.PaleGrey, // Quartz Rock
		XKCDColors.GoldenRod, // Saffron
		XKCDColors.Reddish, // Garnet
		XKCDColors.GreenishTan, // Terrain Sand
		XKCDColors.BabyBlue, // Frost Quartz
		XKCDColors.Rust, // Rosy Quartz
		XKCDColors.WindowsBlue, // Smoky Quartz
		XKCDColors.BurntUmber, // Malachite
		XKCDColors.DarkGreyBlue, // Shungite
		XKCDColors.LightGreyBlue, // Warped Glass
		XKCDColors.LightGreyBlue, // Breakable Intangible Terrain
		XKCDColors.LightGreyBlue, // Breakable Intangible Ice
		XKCDColors.LightGreyBlue, // Breakable Warped Glass
		XKCDColors.LightGreyBlue, // Breakable Quartz Glass
        XKCDColors.GreenishTan, // Terrain Sand (Top Edge)
        XKCDColors.EmeraldGreen, // Grass Platform
        XKCDColors.FadedOrange, // Grass Platform Alt
        XKCDColors.FoamGreen, // Platform Wood
        XKCDColors.DarkSand, // Sand Top
        XKCDColors.SandBrown, // Sand Full
        XKCDColors.LightGreyBlue, // Quartz Flat
        XKCDColors.TomatoRed, // Lava
        XKCDColors.BlueyGrey, // Metallic Surface
        XKCDColors.PaleRed, // Metallic Wet Lava
        XKCDColors.BrightLightBlue, // Metallic Wet Ice
        XKCDColors.GreenishGrey, // Metallic Wet Mud
        XKCDColors.Bronze, // Metallic Wet Sand
        XKCDColors.CandyPink, // Metallic Platform
		XKCDColors.DarkGreyBlue, // Metallic Edge
		XKCDColors.LightBlueGrey, // Metallic Edge Warped Glass
		XKCDColors.AquaBlue, // Coral
		XKCDColors.Grey, // Coral Pillar
		XKCDColors.PowderBlue, // Coral Flat
		XKCDColors.DarkCoral, // Coral Red Tip
		XKCDColors.LightCyan, // Coral Plain
		XKCDColors.MetallicBlue, // Sunken Panel Orange
		XKCDColors.GreyBrown,
		XKCDColors.GreenApple,
        XKCDColors.Crimson, //Crusted Lava
		XKCDColors.BrownishGrey, //Basalt
		XKCDColors.GreenishBeige, //Weathered Sandstone
        XKCDColors.OffWhite, // Steel Bulkhead
        XKCDColors.Fuchsia, // Air Lock Large
        XKCDColors.Grapefruit, // Air Lock Medium
        XKCDColors.Grape, // Air Lock Small
        XKCDColors.BlueViolet, // Caution Striped Panel
        XKCDColors.GrossGreen, // Green Mechanical Structure
        XKCDColors.BrownyGreen, // Brown Mechanical Structure
        XKCDColors.CoolGrey, // Metallic Claw Plate
        XKCDColors.CoolBlue, // Blue Mechanical Structure
        XKCDColors.CoolGreen,
        XKCDColors.GreyBrown,
        XKCDColors.GreyBlue,
        XKCDColors.Ice

    };

	/// <summary>
	/// One entry per TerrainType value from 0 to 75, in enum order. Setup and the Is* checks read
	/// it without a bounds check, so a new tile type needs an entry here or those calls throw
	/// IndexOutOfRangeException.
	/// </summary>
	private static TileFlags[] tileFlags = new TileFlags[]
	{
		// Sky
		TileFlags.None,
		// Dirt
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
		// Stone
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
		// Intangible Ice
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
		// Mud
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
		// Clay
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
		// Grass
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
		// Hero Soil
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
		// Iron Rock
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
		// Gold Rock
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
		// Green Amethyst
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
		// Amethyst
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
		// Tin Rock
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
		// Lead Rock
		TileFlags.Visible | TileFlags.Natural,
		// Bluegrey Chalky Rock
		TileFlags.Visible | TileFlags.Natural,
		// Teal Rock
		TileFlags.Visible | TileFlags.Natural,
		// Cobble Stone
		TileFlags.Visible | TileFlags.Natural,
		// Chestnut Rock
		TileFlags.Visible | TileFlags.Natural,
		// Green Turquoise
		TileFlags.Visible | TileFlags.Natural,
		// Lapis Lazuli
		TileFlags.Visible | TileFlags.Natural,
		// Platinum Rock
		TileFlags.Visible | TileFlags.Natural,
		// Yellow Amber
		TileFlags.Visible | TileFlags.Natural,
		// Burdock
		TileFlags.Visible | TileFlags.Natural,
		// Wild Orchid
		TileFlags.Visible | TileFlags.Natural,
		// Nephrite
		TileFlags.Visible | TileFlags.Natural,
		// Quartz Rock
		TileFlags.Visible | TileFlags.Natural,
		// Saffron
		TileFlags.Visible | TileFlags.Natural,
		// Garnet
		TileFlags.Visible | TileFlags.Natural,
		// Terrain Sand
		TileFlags.Visible | TileFlags.Natural,
		// Frost Quartz
		TileFlags.Visible | TileFlags.Natural | TileFlags.Glass,
		// Rosy Quartz
		TileFlags.Visible,
		// Smoky Quartz
		TileFlags.Visible | TileFlags.Glass,
		// Malachite
		TileFlags.Visible,
		// Shungite
		TileFlags.Visible | TileFlags.Platform,
        // Warped Glass
        TileFlags.System,
		// Breakable Intangible Terrain
		TileFlags.System,
        // Breakable Intangible Ice
        TileFlags.System,
		// Breakable Warped Glass
		TileFlags.System,
		// Breakable Quartz Glass
		TileFlags.System,
		// Terrain Sand (Top Edge)
		TileFlags.Visible | TileFlags.Natural,
		// Grass Platform
		TileFlags.Visible | TileFlags.Natural,
		// Grass Alt Platform
		TileFlags.Visible | TileFlags.Natural,
		// Platform Wood
		TileFlags.Visible | TileFlags.Natural,
		// Sand Top
		TileFlags.Visible | TileFlags.Natural,
		// Sand Full
		TileFlags.Visible | TileFlags.Natural | TileFlags.Glass,
		// Quartz Flat
		TileFlags.System,
		// Lava
		TileFlags.Visible | TileFlags.Natural,
		// Metallic Surface
		TileFlags.Visible | TileFlags.Natural,
		// Metallic Wet Lava
		TileFlags.Visible | TileFlags.Natural,
		// Metallic Wet Ice
		TileFlags.Visible | TileFlags.Natural,
		// Metallic Wet Mud
		TileFlags.Visible | TileFlags.Natural,
		// Metallic Wet Sand
		TileFlags.Visible | TileFlags.Natural | TileFlags.Glass,
		// Metallic Platform
		TileFlags.Visible | TileFlags.Natural,
		// Metallic Edge
		TileFlags.Visible | TileFlags.Natural | TileFlags.Platform,
		// Metallic Edge Warped Glass
		TileFlags.Visible | TileFlags.Natural,
		// Coral
		TileFlags.Visible | TileFlags.Natural,
		// Coral Pillar
		TileFlags.Visible | TileFlags.Natural,
		// Coral Flat
		TileFlags.Visible | TileFlags.Natural,
		// Coral Red Tip
		TileFlags.Visible | TileFlags.Natural,
		// Coral Plain
		TileFlags.Visible | TileFlags.Natural,
		// Sunken Panel Orange
		TileFlags.Visible | TileFlags.Natural | TileFlags.Glass,
		// Quartz Hollow
		TileFlags.Visible | TileFlags.Natural | TileFlags.Glass,
		// Quartz Speckled
		TileFlags.System | TileFlags.Unsaved,
		// Crusted Lava
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
		// Basalt
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
		// Weathered Sandstone
		TileFlags.Visible | TileFlags.Natural | TileFlags.Editable,
        // Steel Bulkhead
        TileFlags.Visible | TileFlags.Natural,
        // Airlock Large
        TileFlags.Visible | TileFlags.Natural,
        // Airlock Medium
        TileFlags.Visible | TileFlags.Natural,
        // Airlock Small
        TileFlags.Visible | TileFlags.Natural,
        // Caution Striped Panel
        TileFlags.Visible | TileFlags.Natural,
        // Green Mechanical Structure
        TileFlags.Visible | TileFlags.Natural,
        // Brown Mechanical Structure
        TileFlags.Visible | TileFlags.Natural,
        // Metallic Claw Plate
        TileFlags.Visible | TileFlags.Natural,
        // Blue Mechanical Structure
        TileFlags.Visible | TileFlags.Natural,

        TileFlags.Visible | TileFlags.Natural
    };

    /// <summary>
    /// Null until Setup runs. Setup also uses this null as its run-once check.
    /// </summary>
    public static TerrainType[] visibleTiles = null;
	public static TerrainType[] visiblePlatforms = null;

	/// <summary>
	/// Maps a TerrainType value to its 1-based position in visibleTiles, so a value k means
	/// visibleTiles[k - 1]. A value of 0 means the type is not in that list. The size must cover
	/// every type Setup loops over.
	/// </summary>
	public static int[] visibleIndexs = new int[76];
	/// <summary>
	/// Same scheme for visiblePlatforms, numbered separately. Non-platform types keep the default
	/// 0.
	/// </summary>
	public static int[] visiblePlatformsIndexs = new int[76];

    /// <summary>
    /// Types past the end of the table come back magenta, so a missing colour shows on screen
    /// instead of throwing.
    /// </summary>
    public static Color32 GetColor(TerrainType terrainType)
    {
        if (tileColor.Length <= (byte)terrainType)
        {
            return Color.magenta;
        }
        return tileColor[(int)terrainType];
    }

	/// <summary>
	/// Builds the two lookup lists and their index arrays once; later calls return at once. Visible
	/// types with the Platform flag go to visiblePlatforms, other visible types go to visibleTiles,
	/// and invisible types go to neither. With the current flags, entry 0 has no flags and gets 0,
	/// and entry 1 gets visibleIndexs 1. Entry 33 is the first visible platform and gets
	/// visiblePlatformsIndexs 1.
	/// </summary>
	public static void Setup()
	{
		if (visibleTiles != null)
		{
			return;
		}

		List<TerrainType> visible = new List<TerrainType>();
		List<TerrainType> platforms = new List<TerrainType>();

		// Both counters start at 1 because 0 is reserved for a type that is not in the list.
		int i = 1;
		int p = 1;

		// This bound matches the flags table length and both index array sizes, so all three must
		// change together.
		for (int type = 0; type < 76; type++)
		{
			if (IsVisible((TerrainType)type))
			{
				if (IsPlatform((TerrainType)type))
				{
					platforms.Add((TerrainType)type);
					visiblePlatformsIndexs[type] = p++;
				}
				else
				{
					visible.Add((TerrainType)type);
					visibleIndexs[type] = i++;
				}
			}
			else
			{
				// Platform types also keep 0 in this array, since only the non-platform branch
				// assigns a position.
				visibleIndexs[type] = 0;
			}
		}

		visibleTiles = visible.ToArray();
		visiblePlatforms = platforms.ToArray();
	}

	/// <summary>
	/// Like the other flag checks below, this indexes tileFlags directly, so the type must lie
	/// within that table.
	/// </summary>
	public static bool IsUnsaved(TerrainType terrainType)
	{
		return ((tileFlags[(int)terrainType] & TileFlags.Unsaved) != 0);
	}

	public static bool IsVisible(TerrainType terrainType)
	{
		return ((tileFlags[(int)terrainType] & TileFlags.Visible) != 0);
	}

	public static bool IsNatural(TerrainType terrainType)
	{
		return ((tileFlags[(int)terrainType] & TileFlags.Natural) != 0);
	}

	public static bool IsPlatform(TerrainType terrainType)
	{
		return ((tileFlags[(int)terrainType] & TileFlags.Platform) != 0);
	}

	public static bool IsEditable(TerrainType terrainType)
	{
		return ((tileFlags[(int)terrainType] & TileFlags.Editable) != 0);
	}

	public static bool IsGlass(TerrainType terrainType)
	{
		return ((tileFlags[(int)terrainType] & TileFlags.Glass) != 0);
	}

	public static bool IsSystem(TerrainType terrainType)
	{
		return ((tileFlags[(int)terrainType] & TileFlags.System) != 0);
	}
}
