/*
 * Loads a matrix processor's settings from JSON and uses them for placement and tooltips. The
 * settings are its placement requirements, processing time, hopper size, sound and codex names,
 * recipe list and allowed biomes. The constructor fills each field and falls back to fixed
 * defaults where a key is missing. CanPlace and _GetToolTip then both work from allowedBiomes: one
 * gates placement by the biome under the target tile, and the other lists those biomes for the
 * player.
 */
using System;
using UnityEngine;
using LitJson;

[Factory("Tangibles", "matrixProcessor")]
public class MatrixProcessorData : PlaceableData
{

    public bool requirePowered;
    public bool requireCommandCenter;
    public bool requirePressurization;
    public bool requireTerraformed;
    public Biome[] allowedBiomes;

    public float timePerItem;
    public int maxHopperSize;
    public MatrixRecipe[] matrixRecipes;

    public string loopSound;
    public string codexBook;

    public MatrixProcessorData(JsonData json) : base(json)
    {
        getBoolean(json, "requirePowered", out requirePowered);
        getBoolean(json, "requireCommandCenter", out requireCommandCenter);
        getBoolean(json, "requirePressurization", out requirePressurization);
        getBoolean(json, "requireTerraformed", out requireTerraformed);
        // A missing timePerItem becomes 20 and a missing maxHopperSize becomes 50; the four
        // require flags are left to whatever getBoolean writes.
        if (!getFloat(json, "timePerItem", out timePerItem)) { timePerItem = 20; }
        if (!getInt(json, "maxHopperSize", out maxHopperSize)) { maxHopperSize = 50; }

        getString(json, "codexBook", out codexBook);
        getString(json, "loopSound", out loopSound);

        // Recipes are built only when the key holds an array; otherwise matrixRecipes stays null.
        if (json.Contains("matrixRecipes") && json["matrixRecipes"].IsArray)
        {
            // The array is sized to the JSON count, and each slot gets a fresh MatrixRecipe before
            // its fields are read.
            matrixRecipes = new MatrixRecipe[json["matrixRecipes"].Count];
            JsonData jsonConvert = json["matrixRecipes"];
            for (int i = 0; i < jsonConvert.Count; i++)
            {
                if (!jsonConvert.IsArray) { break; }
                if (i > jsonConvert.Count) { break; }
                matrixRecipes[i] = new MatrixRecipe();

                // A missing input slot is set to the string "EmptyGUID" rather than keeping the
                // empty string from MatrixRecipe's initializer. outputGUID gets no such fallback.
                if (!getString(jsonConvert[i], "inputResource1", out matrixRecipes[i].inputResource1)) { matrixRecipes[i].inputResource1 = "EmptyGUID"; }
                if (!getString(jsonConvert[i], "inputResource2", out matrixRecipes[i].inputResource2)) { matrixRecipes[i].inputResource2 = "EmptyGUID"; }
                if (!getString(jsonConvert[i], "inputResource3", out matrixRecipes[i].inputResource3)) { matrixRecipes[i].inputResource3 = "EmptyGUID"; }
                if (!getString(jsonConvert[i], "inputResource4", out matrixRecipes[i].inputResource4)) { matrixRecipes[i].inputResource4 = "EmptyGUID"; }
                if (!getString(jsonConvert[i], "inputResource5", out matrixRecipes[i].inputResource5)) { matrixRecipes[i].inputResource5 = "EmptyGUID"; }
                getString(jsonConvert[i], "outputGUID", out matrixRecipes[i].outputGUID);
            }
        }

        if (json.Contains("allowedBiomes") && json["allowedBiomes"].IsArray)
        {
            // Each biome is read by its index in the JSON array, so the order is kept as written
            // in the data.
            allowedBiomes = new Biome[json["allowedBiomes"].Count];
            for (int i = 0; i < allowedBiomes.Length; i++)
            {
                getEnum<Biome>(json["allowedBiomes"], i, out allowedBiomes[i]);
            }
        }

        needUpdate = true;
        placeableScript = "MatrixProcessor";
    }

    /// <summary>
    /// A null or empty biome list allows any tile. Otherwise the biome at (x, y) must equal one
    /// entry: with allowedBiomes {A, B}, a tile in B returns true and a tile in C returns false.
    /// </summary>
    public override bool CanPlace(PlayerEntity placer, EdgeDynamicWorld world, int x, int y)
    {
        if (allowedBiomes == null || allowedBiomes.Length == 0) { return true; }
        Biome standingBiome = world.GetBiome(x, y);

        foreach (Biome allowedBiome in allowedBiomes)
        {
            if (allowedBiome == standingBiome)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Reads the biome list from the hovered item's own tangible data rather than from this
    /// instance. It returns the base layout unchanged when there is no local player or the item's
    /// data is not MatrixProcessorData.
    /// </summary>
    protected override ElementLayout _GetToolTip(Item item, bool addIcon)
    {
        ElementLayout layout = base._GetToolTip(item, addIcon);

        if (EGame.i.getLocalPlayer() == null) { return layout; }

        MatrixProcessorData miningLaserData = item.getTangibleData() as MatrixProcessorData;
        if (miningLaserData == null) { return layout; }

        if (miningLaserData.allowedBiomes == null)
        {
            layout.AddParagraph("Can Be Placed Anywhere!", XKCDColors.ColorTranslator.ToHtml(XKCDColors.Olive));
            return layout;
        }

        string paragraph = string.Empty;

        // Each biome name is appended followed by ", ", so a list of A and B reads "A, B, ".
        for (int i = 0; i < miningLaserData.allowedBiomes.Length; i++)
        {
            paragraph = paragraph + miningLaserData.allowedBiomes[i].ToString() + ", ";
        }

        layout.AddParagraph("Can Only Place in " + paragraph, XKCDColors.ColorTranslator.ToHtml(XKCDColors.Olive));
        return layout;
    }
}

/// <summary>
/// Plain holder for one recipe: five named input resource slots and one output, each starting as an
/// empty string until the constructor above reads them.
/// </summary>
public class MatrixRecipe
{
    public string inputResource1 = string.Empty;
    public string inputResource2 = string.Empty;
    public string inputResource3 = string.Empty;
    public string inputResource4 = string.Empty;
    public string inputResource5 = string.Empty;
    public string outputGUID = string.Empty;
}
