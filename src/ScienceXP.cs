/// <summary>
/// Global table of science XP amounts held as mutable static ints, so any code can read or
/// overwrite them at runtime. SchematicData falls back to SCIENCE_PER_SCHEM and SCIENCE_PER_CRAFT
/// when a schematic's JSON has no learn or make value. It copies them at construction, so changing
/// them later does not alter schematics already loaded. The per-structure fields have no
/// initialiser and so start at zero until something assigns them. The rest start at the values
/// shown; for example, SCIENCE_PER_TITANIUM starts at 30 and SCIENCE_PER_CRAFT_MAX at 50.
/// </summary>
public class ScienceXP
{

    public static int SCIENCE_PER_STRUCTUREDIRT;
    public static int SCIENCE_PER_STRUCTUREROCK;
    public static int SCIENCE_PER_STRUCTUREMUD;
    public static int SCIENCE_PER_STRUCTURECLAY;
    public static int SCIENCE_PER_STRUCTUREICE;
    public static int SCIENCE_PER_STRUCTUREBIOMASS;
    public static int SCIENCE_PER_STRUCTUREALUMINUM;
    public static int SCIENCE_PER_STRUCTUREURANIUM;
    public static int SCIENCE_PER_STRUCTURETITANIUM;
    public static int SCIENCE_PER_STRUCTURERADIUM;
    public static int SCIENCE_PER_STRUCTUREPROMETHIUM;
    public static int SCIENCE_PER_STRUCTUREDARKMATTER;
    public static int SCIENCE_PER_STRUCTUREHEADHUNTERBAMBOO;
    public static int SCIENCE_PER_STRUCTUREHEADHUNTERDETAIL;
    public static int SCIENCE_PER_STRUCTUREHEADHUNTERGLYPH;
    public static int SCIENCE_PER_STRUCTUREHEADHUNTERTECH;
    public static int SCIENCE_PER_STRUCTUREHEADHUNTERTILE;
    public static int SCIENCE_PER_STRUCTUREHEADHUNTERWINDOW;
    public static int SCIENCE_PER_STRUCTUREPENGUINHEAT;
    public static int SCIENCE_PER_STRUCTUREPENGUINICEBLOCK;
    public static int SCIENCE_PER_STRUCTUREPENGUINORWHITE;
    public static int SCIENCE_PER_STRUCTUREPENGUINPIPELINE;
    public static int SCIENCE_PER_STRUCTUREPENGUINTECH;
    public static int SCIENCE_PER_STRUCTUREPENGUINWINDOW;

    public static int SCIENCE_PER_TILE = 5;
    public static int SCIENCE_PER_CREATURE = 3;
    public static int SCIENCE_PER_CRAFT = 1;
    public static int SCIENCE_PER_SCHEM = 5;
    public static int SCIENCE_PER_DIRT = 5;
    public static int SCIENCE_PER_ROCK = 5;
    public static int SCIENCE_PER_MUD = 5;
    public static int SCIENCE_PER_CLAY = 5;
    public static int SCIENCE_PER_ICE = 15;
    public static int SCIENCE_PER_BIOMASS = 20;
    public static int SCIENCE_PER_ALUMINUM = 15;
    public static int SCIENCE_PER_URANIUM = 15;
    public static int SCIENCE_PER_TITANIUM = 30;
    public static int SCIENCE_PER_RADIUM = 40;
    public static int SCIENCE_PER_PROMETHIUM = 20;
    public static int SCIENCE_PER_DARKMATTER = 20;
    public static int SCIENCE_PER_CRAFT_MAX = 50;
}
