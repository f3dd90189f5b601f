/*
 * Turns a tool's JSON definition into a pick's beam settings, four sound names, and a foreground
 * and background break strength for each material kind. The constructor hands the JSON to the
 * ToolData base, then reads each key from the inherited rootJson. Any key that cannot be read
 * falls back down a cascade: foreBase and backBase feed the natural and structural tier values,
 * and those tiers feed each material value on the same side. The reads must stay in this order,
 * because every fallback copies a field that has to be final already. Sounds fall back to fixed
 * names.
 */
using LitJson;
using System.Linq;
using UnityEngine;

/// <summary>
/// Tagged through the Factory attribute with the "Tangibles" and "ToolPick" pair; nothing in this
/// class reads that tag itself.
/// </summary>
[Factory("Tangibles", "ToolPick")]
public class ToolPickData : ToolData
{
    // changes to the behavior of this damager
    public int beamPattern;
    /// <summary>
    /// The constructor reads this as a float or, failing that, as an int, and uses 9 only when
    /// neither read succeeds. The constructor writes the field through an out argument, so this
    /// initializer never survives construction on its own.
    /// </summary>
    public float beamLength = 9;
    /// <summary>
    /// The constructor sets this to 0.75 when the key is missing or unreadable. No range is
    /// enforced, so zero, negative or very large values pass through unchanged.
    /// </summary>
    public float patternModifier = 0.75f;

    // foreground amount to break stuff in and sounds to play
    public float foreBase = 5;
    /// <summary>
    /// These names have no initializer. The constructor fills each one from the key of the same
    /// name or, failing that, from a fixed fallback name. A config can override any one sound
    /// without touching the other three.
    /// </summary>
    public string crushSound;
    public string steamSound;
    public string deepSound;
    public string endSound;

    // foreground break modifiers
    // natives
    public float foreNatural = 5;
    /// <summary>
    /// Each per-material natural foreground value is read from a key spelled exactly like the
    /// field. When the key is absent, the value copies foreNatural rather than foreBase, so setting
    /// foreNatural alone retunes every natural material left unset.
    /// </summary>
    public float foreDirt = 5;
    public float foreRock = 5;
    public float foreIce = 5;
    public float foreMud = 5;
    public float foreClay = 5;
    public float foreBiomass = 5;
    public float foreAluminum = 5;
    public float foreTitanium = 5;
    public float foreUranium = 5;
    public float foreRadium = 5;
    public float foreDarkMatter = 5;
    public float forePromethium = 5;
    // structurals
    public float foreStructural = 5;
    /// <summary>
    /// Each structural foreground value falls back to foreStructural, which itself falls back to
    /// foreBase. This lets a config tune the natural and structural forms of the same material, for
    /// example dirt and structural dirt, apart from each other.
    /// </summary>
    public float foreStructDirt = 5;
    public float foreStructRock = 5;
    public float foreStructIce = 5;
    public float foreStructMud = 5;
    public float foreStructClay = 5;
    public float foreStructBiomass = 5;
    public float foreStructAluminum = 5;
    public float foreStructTitanium = 5;
    public float foreStructUranium = 5;
    public float foreStructRadium = 5;
    public float foreStructDarkMatter = 5;
    public float foreStructPromethium = 5;
    /// <summary>
    /// The field and its JSON key are both spelled forStructArtificalAutomation. A config must use
    /// that exact key, or the value silently becomes foreStructural.
    /// </summary>
    public float forStructArtificalAutomation = 5;
    public float foreStructArtificalEgyptian = 5;
    public float foreStructArtificalFantic = 5;
    public float foreStructArtificalHeadHunter = 5;
    public float foreStructHeadHunterBamboo = 5;
    public float foreStructHeadHunterDetail = 5;
    public float foreStructHeadHunterGlyph = 5;
    public float foreStructHeadHunterTech = 5;
    public float foreStructHeadHunterTile = 5;
    public float foreStructHeadHunterWindow = 5;
    public float foreStructPenguinHeat = 5;
    public float foreStructPenguinIceBlock = 5;
    public float foreStructPenguinOrwhite = 5;
    public float foreStructPenguinPipeline = 5;
    public float foreStructPenguinTech = 5;
    public float foreStructPenguinWindow = 5;
    public float foreStructCandyCane = 5;
    public float foreStructArkPlatform = 5;
    public float foreStructAutomotopiaCleanWhite = 5;
    public float foreStructAutomotopiaCooler = 5;
    public float foreStructAutomotopiaCordWall = 5;
    public float foreStructAutomotopiaPowerBeam = 5;
    public float foreStructAutomotopiaWindowBeam = 5;
    public float foreStructAutomotopiaWindowGrate = 5;
    /// <summary>
    /// These three Primal entries have no Struct in their names, yet the constructor gives them
    /// foreStructural, not foreNatural, when their keys are absent.
    /// </summary>
    public float forePrimalCrimVine = 5;
    public float forePrimalPod = 5;
    public float forePrimalVine = 5;
    public float foreStructLab = 5;
    public float foreStructLabWindow = 5;
    public float foreStructLivingWindow = 5;
    /// <summary>
    /// The Nest entries likewise default to foreStructural rather than to any natural value.
    /// </summary>
    public float foreNestCrab = 5;
    public float foreNestJelly = 5;
    public float foreNestRaptor = 5;
    public float foreNestZombie = 5;
    public float foreStructTerraformPipe = 5;
    public float foreStructTerraformWindow = 5;
    public float foreStructTerraformZag = 5;

    // background break dmg
    public float backBase = 5;

    // background break modifiers
    // natives
    public float backNatural = 5;
    /// <summary>
    /// These are the background counterparts of the natural foreground values. Each falls back to
    /// backNatural, which falls back to backBase, and never to a foreground value, so foreground
    /// and background tuning stay fully independent.
    /// </summary>
    public float backDirt = 5;
    public float backRock = 5;
    public float backIce = 5;
    public float backMud = 5;
    public float backClay = 5;
    public float backBiomass = 5;
    public float backAluminum = 5;
    public float backTitanium = 5;
    public float backUranium = 5;
    public float backRadium = 5;
    public float backDarkMatter = 5;
    public float backPromethium = 5;
    // structurals
    public float backStructural = 5;
    /// <summary>
    /// Each background structural value falls back to backStructural, which falls back to backBase,
    /// mirroring the foreground structural block above.
    /// </summary>
    public float backStructDirt = 5;
    public float backStructRock = 5;
    public float backStructIce = 5;
    public float backStructMud = 5;
    public float backStructClay = 5;
    public float backStructBiomass = 5;
    public float backStructAluminum = 5;
    public float backStructTitanium = 5;
    public float backStructUranium = 5;
    public float backStructRadium = 5;
    public float backStructDarkMatter = 5;
    public float backStructPromethium = 5;
    public float backStructArtificalAutomation = 5;
    public float backStructArtificalEgyptian = 5;
    public float backStructArtificalFantic = 5;
    public float backStructArtificalHeadHunter = 5;
    public float backStructHeadHunterBamboo = 5;
    public float backStructHeadHunterDetail = 5;
    public float backStructHeadHunterGlyph = 5;
    public float backStructHeadHunterTech = 5;
    public float backStructHeadHunterTile = 5;
    public float backStructHeadHunterWindow = 5;
    public float backStructPenguinHeat = 5;
    public float backStructPenguinIceBlock = 5;
    public float backStructPenguinOrwhite = 5;
    public float backStructPenguinPipeline = 5;
    public float backStructPenguinTech = 5;
    public float backStructPenguinWindow = 5;
    public float backStructCandyCane = 5;
    public float backStructArkPlatform = 5;
    public float backStructAutomotopiaCleanWhite = 5;
    public float backStructAutomotopiaCooler = 5;
    public float backStructAutomotopiaCordWall = 5;
    public float backStructAutomotopiaPowerBeam = 5;
    public float backStructAutomotopiaWindowBeam = 5;
    public float backStructAutomotopiaWindowGrate = 5;
    /// <summary>
    /// As on the foreground side, these Primal entries and the Nest entries after them default to
    /// backStructural when their keys are absent.
    /// </summary>
    public float backPrimalCrimVine = 5;
    public float backPrimalPod = 5;
    public float backPrimalVine = 5;
    public float backStructLab = 5;
    public float backStructLabWindow = 5;
    public float backStructLivingWindow = 5;
    public float backNestCrab = 5;
    public float backNestJelly = 5;
    public float backNestRaptor = 5;
    public float backNestZombie = 5;
    public float backStructTerraformPipe = 5;
    public float backStructTerraformWindow = 5;
    public float backStructTerraformZag = 5;

    /// <summary>
    /// Builds every value in four stages: beam settings, then the bases and tiers, then each
    /// material, then sounds. getFloat, getInt and getString take out arguments, so each call must
    /// write its field before returning, whether or not it reports success. The if after each call
    /// restores a usable value when the read fails. Example: with only foreBase 8 and foreNatural 3
    /// in the JSON, foreNatural and foreDirt become 3, foreStructural and foreStructRock become 8,
    /// and every back value becomes 5.
    /// </summary>
    public ToolPickData( JsonData json ) : base(json)
    {
        // read the variables from the json
        if (!getFloat( rootJson, "beamLength",       out this.beamLength       ))
        {
            // Holds the int fallback read, because beamLength itself has just been written by the
            // failed float read.
            int readInt;
            // When the float read reports failure, the same key is retried as an int and widened,
            // so a value of 12 becomes 12f. Only when both reads fail is beamLength set back to 9.
            if (getInt(rootJson, "beamLength", out readInt))
                this.beamLength = readInt;
            else this.beamLength = 9;
        }
        // This call has no fallback branch and its return value is ignored. beamPattern holds
        // whatever getInt writes through the out argument.
        getInt( rootJson, "beamPattern",        out this.beamPattern        );
        // patternModifier is reset to 0.75 here, because the failed read has already written the
        // field through out and the field initializer no longer applies.
        if (!getFloat( rootJson, "patternModifier",  out this.patternModifier  ))
            this.patternModifier = 0.75f;

        // read in all the natural break strengths
        if (!getFloat( rootJson, "foreBase", out this.foreBase ))
            this.foreBase = 5;
        // The two bases are read first because every later fallback traces back to them. Each
        // falls back to 5, so an empty JSON object leaves every break value at 5.
        if (!getFloat( rootJson, "backBase", out this.backBase ))
            this.backBase = 5;
        // The natural tiers copy the bases when their keys are absent. They must be set before any
        // per-material natural value, since those copy them. With foreBase 6 and no foreNatural
        // key, foreNatural becomes 6, and so does every natural foreground material left unset.
        if (!getFloat( rootJson, "foreNatural", out this.foreNatural ))
            this.foreNatural = this.foreBase;
        if (!getFloat( rootJson, "backNatural", out this.backNatural ))
            this.backNatural = this.backBase;
        // read in all the structural break strengths
        if (!getFloat( rootJson, "foreStructural", out this.foreStructural ))
            this.foreStructural = this.foreBase;
        // The structural tiers also copy the bases, alongside the natural tiers. This lets a
        // config give structures a different default from natural ground, for example foreNatural
        // 3 with foreStructural 9.
        if (!getFloat( rootJson, "backStructural", out this.backStructural ))
            this.backStructural = this.backBase;
        // An explicit key wins; otherwise the field takes a copy of foreNatural's current value.
        // Because a float is copied by value, changing foreNatural on this object later does not
        // update these fields.
        if (!getFloat( rootJson, "foreDirt", out this.foreDirt ))
            this.foreDirt = this.foreNatural;
        if (!getFloat( rootJson, "foreRock", out this.foreRock ))
            this.foreRock = this.foreNatural;
        if (!getFloat( rootJson, "foreIce", out this.foreIce ))
            this.foreIce = this.foreNatural;
        if (!getFloat( rootJson, "foreMud", out this.foreMud ))
            this.foreMud = this.foreNatural;
        if (!getFloat( rootJson, "foreClay", out this.foreClay ))
            this.foreClay = this.foreNatural;
        if (!getFloat( rootJson, "foreBiomass", out this.foreBiomass ))
            this.foreBiomass = this.foreNatural;
        if (!getFloat( rootJson, "foreAluminum", out this.foreAluminum ))
            this.foreAluminum = this.foreNatural;
        if (!getFloat( rootJson, "foreTitanium", out this.foreTitanium ))
            this.foreTitanium = this.foreNatural;
        if (!getFloat( rootJson, "foreUranium", out this.foreUranium ))
            this.foreUranium = this.foreNatural;
        if (!getFloat( rootJson, "foreRadium", out this.foreRadium ))
            this.foreRadium = this.foreNatural;
        if (!getFloat( rootJson, "foreDarkMatter", out this.foreDarkMatter ))
            this.foreDarkMatter = this.foreNatural;
        if (!getFloat( rootJson, "forePromethium", out this.forePromethium ))
            this.forePromethium = this.foreNatural;
        // Background natural values use backNatural in the same way. A foreground key never
        // reaches them, so backDirt stays at backNatural even when foreDirt is set.
        if (!getFloat( rootJson, "backDirt", out this.backDirt ))
            this.backDirt = this.backNatural;
        if (!getFloat( rootJson, "backRock", out this.backRock ))
            this.backRock = this.backNatural;
        if (!getFloat( rootJson, "backIce", out this.backIce ))
            this.backIce = this.backNatural;
        if (!getFloat( rootJson, "backMud", out this.backMud ))
            this.backMud = this.backNatural;
        if (!getFloat( rootJson, "backClay", out this.backClay ))
            this.backClay = this.backNatural;
        if (!getFloat( rootJson, "backBiomass", out this.backBiomass ))
            this.backBiomass = this.backNatural;
        if (!getFloat( rootJson, "backAluminum", out this.backAluminum ))
            this.backAluminum = this.backNatural;
        if (!getFloat( rootJson, "backTitanium", out this.backTitanium ))
            this.backTitanium = this.backNatural;
        if (!getFloat( rootJson, "backUranium", out this.backUranium ))
            this.backUranium = this.backNatural;
        if (!getFloat( rootJson, "backRadium", out this.backRadium ))
            this.backRadium = this.backNatural;
        if (!getFloat( rootJson, "backDarkMatter", out this.backDarkMatter ))
            this.backDarkMatter = this.backNatural;
        if (!getFloat( rootJson, "backPromethium", out this.backPromethium ))
            this.backPromethium = this.backNatural;

        // structurals
        if (!getFloat( rootJson, "foreStructDirt", out this.foreStructDirt ))
            this.foreStructDirt = this.foreStructural;
        // Structural foreground values copy foreStructural when their key is missing.
        // foreStructural must hold its final value by this point, which the tier reads above
        // ensure.
        if (!getFloat( rootJson, "foreStructRock", out this.foreStructRock ))
            this.foreStructRock = this.foreStructural;
        if (!getFloat( rootJson, "foreStructIce", out this.foreStructIce ))
            this.foreStructIce = this.foreStructural;
        if (!getFloat( rootJson, "foreStructMud", out this.foreStructMud ))
            this.foreStructMud = this.foreStructural;
        if (!getFloat( rootJson, "foreStructClay", out this.foreStructClay ))
            this.foreStructClay = this.foreStructural;
        if (!getFloat( rootJson, "foreStructBiomass", out this.foreStructBiomass ))
            this.foreStructBiomass = this.foreStructural;
        if (!getFloat( rootJson, "foreStructAluminum", out this.foreStructAluminum ))
            this.foreStructAluminum = this.foreStructural;
        if (!getFloat( rootJson, "foreStructTitanium", out this.foreStructTitanium ))
            this.foreStructTitanium = this.foreStructural;
        if (!getFloat( rootJson, "foreStructUranium", out this.foreStructUranium ))
            this.foreStructUranium = this.foreStructural;
        if (!getFloat( rootJson, "foreStructRadium", out this.foreStructRadium ))
            this.foreStructRadium = this.foreStructural;
        if (!getFloat( rootJson, "foreStructDarkMatter", out this.foreStructDarkMatter ))
            this.foreStructDarkMatter = this.foreStructural;
        if (!getFloat( rootJson, "foreStructPromethium", out this.foreStructPromethium ))
            this.foreStructPromethium = this.foreStructural;
        // The key is looked up under this exact spelling, which matches the field name.
        if (!getFloat( rootJson, "forStructArtificalAutomation", out this.forStructArtificalAutomation ))
            this.forStructArtificalAutomation = this.foreStructural;
        if (!getFloat( rootJson, "foreStructArtificalEgyptian", out this.foreStructArtificalEgyptian ))
            this.foreStructArtificalEgyptian = this.foreStructural;
        if (!getFloat( rootJson, "foreStructArtificalFantic", out this.foreStructArtificalFantic ))
            this.foreStructArtificalFantic = this.foreStructural;
        if (!getFloat( rootJson, "foreStructArtificalHeadHunter", out this.foreStructArtificalHeadHunter ))
            this.foreStructArtificalHeadHunter = this.foreStructural;
        if (!getFloat( rootJson, "foreStructHeadHunterBamboo", out this.foreStructHeadHunterBamboo ))
            this.foreStructHeadHunterBamboo = this.foreStructural;
        if (!getFloat( rootJson, "foreStructHeadHunterDetail", out this.foreStructHeadHunterDetail ))
            this.foreStructHeadHunterDetail = this.foreStructural;
        if (!getFloat( rootJson, "foreStructHeadHunterGlyph", out this.foreStructHeadHunterGlyph ))
            this.foreStructHeadHunterGlyph = this.foreStructural;
        if (!getFloat( rootJson, "foreStructHeadHunterTech", out this.foreStructHeadHunterTech ))
            this.foreStructHeadHunterTech = this.foreStructural;
        if (!getFloat( rootJson, "foreStructHeadHunterTile", out this.foreStructHeadHunterTile ))
            this.foreStructHeadHunterTile = this.foreStructural;
        if (!getFloat( rootJson, "foreStructHeadHunterWindow", out this.foreStructHeadHunterWindow ))
            this.foreStructHeadHunterWindow = this.foreStructural;
        if (!getFloat( rootJson, "foreStructPenguinHeat", out this.foreStructPenguinHeat ))
            this.foreStructPenguinHeat = this.foreStructural;
        if (!getFloat( rootJson, "foreStructPenguinIceBlock", out this.foreStructPenguinIceBlock ))
            this.foreStructPenguinIceBlock = this.foreStructural;
        if (!getFloat( rootJson, "foreStructPenguinOrwhite", out this.foreStructPenguinOrwhite ))
            this.foreStructPenguinOrwhite = this.foreStructural;
        if (!getFloat( rootJson, "foreStructPenguinPipeline", out this.foreStructPenguinPipeline ))
            this.foreStructPenguinPipeline = this.foreStructural;
        if (!getFloat( rootJson, "foreStructPenguinTech", out this.foreStructPenguinTech ))
            this.foreStructPenguinTech = this.foreStructural;
        if (!getFloat( rootJson, "foreStructPenguinWindow", out this.foreStructPenguinWindow ))
            this.foreStructPenguinWindow = this.foreStructural;
        if (!getFloat( rootJson, "foreStructCandyCane", out this.foreStructCandyCane ))
            this.foreStructCandyCane = this.foreStructural;
        if (!getFloat( rootJson, "foreStructArkPlatform", out this.foreStructArkPlatform ))
            this.foreStructArkPlatform = this.foreStructural;
        if (!getFloat( rootJson, "foreStructAutomotopiaCleanWhite", out this.foreStructAutomotopiaCleanWhite ))
            this.foreStructAutomotopiaCleanWhite = this.foreStructural;
        if (!getFloat( rootJson, "foreStructAutomotopiaCooler", out this.foreStructAutomotopiaCooler ))
            this.foreStructAutomotopiaCooler = this.foreStructural;
        if (!getFloat( rootJson, "foreStructAutomotopiaCordWall", out this.foreStructAutomotopiaCordWall ))
            this.foreStructAutomotopiaCordWall = this.foreStructural;
        if (!getFloat( rootJson, "foreStructAutomotopiaPowerBeam", out this.foreStructAutomotopiaPowerBeam ))
            this.foreStructAutomotopiaPowerBeam = this.foreStructural;
        if (!getFloat( rootJson, "foreStructAutomotopiaWindowBeam", out this.foreStructAutomotopiaWindowBeam ))
            this.foreStructAutomotopiaWindowBeam = this.foreStructural;
        if (!getFloat( rootJson, "foreStructAutomotopiaWindowGrate", out this.foreStructAutomotopiaWindowGrate ))
            this.foreStructAutomotopiaWindowGrate = this.foreStructural;
        // The Primal entries copy foreStructural, not foreNatural. A Primal value meant to follow
        // the natural tier has to be given explicitly in the JSON.
        if (!getFloat( rootJson, "forePrimalCrimVine", out this.forePrimalCrimVine ))
            this.forePrimalCrimVine = this.foreStructural;
        if (!getFloat( rootJson, "forePrimalPod", out this.forePrimalPod ))
            this.forePrimalPod = this.foreStructural;
        if (!getFloat( rootJson, "forePrimalVine", out this.forePrimalVine ))
            this.forePrimalVine = this.foreStructural;
        if (!getFloat( rootJson, "foreStructLab", out this.foreStructLab ))
            this.foreStructLab = this.foreStructural;
        if (!getFloat( rootJson, "foreStructLabWindow", out this.foreStructLabWindow ))
            this.foreStructLabWindow = this.foreStructural;
        if (!getFloat( rootJson, "foreStructLivingWindow", out this.foreStructLivingWindow ))
            this.foreStructLivingWindow = this.foreStructural;
        // The Nest entries also copy foreStructural when their keys are absent.
        if (!getFloat( rootJson, "foreNestCrab", out this.foreNestCrab ))
            this.foreNestCrab = this.foreStructural;
        if (!getFloat( rootJson, "foreNestJelly", out this.foreNestJelly ))
            this.foreNestJelly = this.foreStructural;
        if (!getFloat( rootJson, "foreNestRaptor", out this.foreNestRaptor ))
            this.foreNestRaptor = this.foreStructural;
        if (!getFloat( rootJson, "foreNestZombie", out this.foreNestZombie ))
            this.foreNestZombie = this.foreStructural;
        if (!getFloat( rootJson, "foreStructTerraformPipe", out this.foreStructTerraformPipe ))
            this.foreStructTerraformPipe = this.foreStructural;
        if (!getFloat( rootJson, "foreStructTerraformWindow", out this.foreStructTerraformWindow ))
            this.foreStructTerraformWindow = this.foreStructural;
        if (!getFloat( rootJson, "foreStructTerraformZag", out this.foreStructTerraformZag ))
            this.foreStructTerraformZag = this.foreStructural;
        // Background structural values follow backStructural, mirroring the foreground block.
        // Example: with backBase 4 and backStructural 10, backStructRock becomes 10 while
        // backDirt, via backNatural, becomes 4.
        if (!getFloat( rootJson, "backStructDirt", out this.backStructDirt ))
            this.backStructDirt = this.backStructural;
        if (!getFloat( rootJson, "backStructRock", out this.backStructRock ))
            this.backStructRock = this.backStructural;
        if (!getFloat( rootJson, "backStructIce", out this.backStructIce ))
            this.backStructIce = this.backStructural;
        if (!getFloat( rootJson, "backStructMud", out this.backStructMud ))
            this.backStructMud = this.backStructural;
        if (!getFloat( rootJson, "backStructClay", out this.backStructClay ))
            this.backStructClay = this.backStructural;
        if (!getFloat( rootJson, "backStructBiomass", out this.backStructBiomass ))
            this.backStructBiomass = this.backStructural;
        if (!getFloat( rootJson, "backStructAluminum", out this.backStructAluminum ))
            this.backStructAluminum = this.backStructural;
        if (!getFloat( rootJson, "backStructTitanium", out this.backStructTitanium ))
            this.backStructTitanium = this.backStructural;
        if (!getFloat( rootJson, "backStructUranium", out this.backStructUranium ))
            this.backStructUranium = this.backStructural;
        if (!getFloat( rootJson, "backStructRadium", out this.backStructRadium ))
            this.backStructRadium = this.backStructural;
        if (!getFloat( rootJson, "backStructDarkMatter", out this.backStructDarkMatter ))
            this.backStructDarkMatter = this.backStructural;
        if (!getFloat( rootJson, "backStructPromethium", out this.backStructPromethium ))
            this.backStructPromethium = this.backStructural;
        if (!getFloat( rootJson, "backStructArtificalAutomation", out this.backStructArtificalAutomation ))
            this.backStructArtificalAutomation = this.backStructural;
        if (!getFloat( rootJson, "backStructArtificalEgyptian", out this.backStructArtificalEgyptian ))
            this.backStructArtificalEgyptian = this.backStructural;
        if (!getFloat( rootJson, "backStructArtificalFantic", out this.backStructArtificalFantic ))
            this.backStructArtificalFantic = this.backStructural;
        if (!getFloat( rootJson, "backStructArtificalHeadHunter", out this.backStructArtificalHeadHunter ))
            this.backStructArtificalHeadHunter = this.backStructural;
        if (!getFloat( rootJson, "backStructHeadHunterBamboo", out this.backStructHeadHunterBamboo ))
            this.backStructHeadHunterBamboo = this.backStructural;
        if (!getFloat( rootJson, "backStructHeadHunterDetail", out this.backStructHeadHunterDetail ))
            this.backStructHeadHunterDetail = this.backStructural;
        if (!getFloat( rootJson, "backStructHeadHunterGlyph", out this.backStructHeadHunterGlyph ))
            this.backStructHeadHunterGlyph = this.backStructural;
        if (!getFloat( rootJson, "backStructHeadHunterTech", out this.backStructHeadHunterTech ))
            this.backStructHeadHunterTech = this.backStructural;
        if (!getFloat( rootJson, "backStructHeadHunterTile", out this.backStructHeadHunterTile ))
            this.backStructHeadHunterTile = this.backStructural;
        if (!getFloat( rootJson, "backStructHeadHunterWindow", out this.backStructHeadHunterWindow ))
            this.backStructHeadHunterWindow = this.backStructural;
        if (!getFloat( rootJson, "backStructPenguinHeat", out this.backStructPenguinHeat ))
            this.backStructPenguinHeat = this.backStructural;
        if (!getFloat( rootJson, "backStructPenguinIceBlock", out this.backStructPenguinIceBlock ))
            this.backStructPenguinIceBlock = this.backStructural;
        if (!getFloat( rootJson, "backStructPenguinOrwhite", out this.backStructPenguinOrwhite ))
            this.backStructPenguinOrwhite = this.backStructural;
        if (!getFloat( rootJson, "backStructPenguinPipeline", out this.backStructPenguinPipeline ))
            this.backStructPenguinPipeline = this.backStructural;
        if (!getFloat( rootJson, "backStructPenguinTech", out this.backStructPenguinTech ))
            this.backStructPenguinTech = this.backStructural;
        if (!getFloat( rootJson, "backStructPenguinWindow", out this.backStructPenguinWindow ))
            this.backStructPenguinWindow = this.backStructural;
        if (!getFloat( rootJson, "backStructCandyCane", out this.backStructCandyCane ))
            this.backStructCandyCane = this.backStructural;
        if (!getFloat( rootJson, "backStructArkPlatform", out this.backStructArkPlatform ))
            this.backStructArkPlatform = this.backStructural;
        if (!getFloat( rootJson, "backStructAutomotopiaCleanWhite", out this.backStructAutomotopiaCleanWhite ))
            this.backStructAutomotopiaCleanWhite = this.backStructural;
        if (!getFloat( rootJson, "backStructAutomotopiaCooler", out this.backStructAutomotopiaCooler ))
            this.backStructAutomotopiaCooler = this.backStructural;
        if (!getFloat( rootJson, "backStructAutomotopiaCordWall", out this.backStructAutomotopiaCordWall ))
            this.backStructAutomotopiaCordWall = this.backStructural;
        if (!getFloat( rootJson, "backStructAutomotopiaPowerBeam", out this.backStructAutomotopiaPowerBeam ))
            this.backStructAutomotopiaPowerBeam = this.backStructural;
        if (!getFloat( rootJson, "backStructAutomotopiaWindowBeam", out this.backStructAutomotopiaWindowBeam ))
            this.backStructAutomotopiaWindowBeam = this.backStructural;
        if (!getFloat( rootJson, "backStructAutomotopiaWindowGrate", out this.backStructAutomotopiaWindowGrate ))
            this.backStructAutomotopiaWindowGrate = this.backStructural;
        // The background Primal and Nest entries copy backStructural, matching the foreground
        // side.
        if (!getFloat( rootJson, "backPrimalCrimVine", out this.backPrimalCrimVine ))
            this.backPrimalCrimVine = this.backStructural;
        if (!getFloat( rootJson, "backPrimalPod", out this.backPrimalPod ))
            this.backPrimalPod = this.backStructural;
        if (!getFloat( rootJson, "backPrimalVine", out this.backPrimalVine ))
            this.backPrimalVine = this.backStructural;
        if (!getFloat( rootJson, "backStructLab", out this.backStructLab ))
            this.backStructLab = this.backStructural;
        if (!getFloat( rootJson, "backStructLabWindow", out this.backStructLabWindow ))
            this.backStructLabWindow = this.backStructural;
        if (!getFloat( rootJson, "backStructLivingWindow", out this.backStructLivingWindow ))
            this.backStructLivingWindow = this.backStructural;
        if (!getFloat( rootJson, "backNestCrab", out this.backNestCrab ))
            this.backNestCrab = this.backStructural;
        if (!getFloat( rootJson, "backNestJelly", out this.backNestJelly ))
            this.backNestJelly = this.backStructural;
        if (!getFloat( rootJson, "backNestRaptor", out this.backNestRaptor ))
            this.backNestRaptor = this.backStructural;
        if (!getFloat( rootJson, "backNestZombie", out this.backNestZombie ))
            this.backNestZombie = this.backStructural;
        if (!getFloat( rootJson, "backStructTerraformPipe", out this.backStructTerraformPipe ))
            this.backStructTerraformPipe = this.backStructural;
        if (!getFloat( rootJson, "backStructTerraformWindow", out this.backStructTerraformWindow ))
            this.backStructTerraformWindow = this.backStructural;
        if (!getFloat( rootJson, "backStructTerraformZag", out this.backStructTerraformZag ))
            this.backStructTerraformZag = this.backStructural;

        // sounds
        if (!getString( rootJson, "crushSound", out this.crushSound ))
            this.crushSound = "Hit";
        // Each sound falls back on its own. A config that sets only crushSound keeps "Hiss",
        // "SteamRelease" and "Bang" for the other three. The reset is needed because the failed
        // getString call has already written the field.
        if (!getString( rootJson, "steamSound", out this.steamSound ))
            this.steamSound = "Hiss";
        // deepSound falls back to "SteamRelease" independently of steamSound.
        if (!getString( rootJson, "deepSound", out this.deepSound ))
            this.deepSound = "SteamRelease";
        // endSound is the last read, and nothing else in the constructor depends on it.
        if (!getString( rootJson, "endSound", out this.endSound ))
            this.endSound = "Bang";
    }
}
