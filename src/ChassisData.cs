/*
 * Parses a chassis definition from JSON. For each key in ChassisField.tags it reads a
 * three-element [cost, base value, value per rank] array into three arrays that share the tags'
 * indexes, then reads the unique-component limit, the projectile GUID list and the component
 * lists. ChassisField holds the key strings and the static arrays tags, names and fieldType, which
 * must line up index for index.
 */
using UnityEngine;
using LitJson;

/*
 * Convars: only basic data, simple lists of objects and variables
 * Game variables/methods: Anything that requires an active state of the game, action triggers or event based happenings.
 * Config variables: Private, accessed via flags in the UI,
 * Player variables & Game: for status/save, hooks to interact with NPCs and scripted events in EOSWorld
 */

[Factory("Tangibles","chassis")]
public class ChassisData : TangibleData
{
    /// <summary>
    /// The three arrays are indexed like ChassisField.tags; a cost of -1 marks a field that is
    /// absent or is the components tag.
    /// </summary>
    public float[] costs;
    public float[] baseValue;
    public float[] valuePerRank;
    public int maxUniqueComponents = -1;

    /// <summary>
    /// components defaults to an empty array, while autoComponents and projectileGUIDs stay null
    /// when their keys are absent.
    /// </summary>
    public ChassisComponentData[] components = new ChassisComponentData[0];
    public ChassisComponentData[] autoComponents = null;
   
    public string[] projectileGUIDs = null;

    public ChassisData(JsonData json)
        : base(json)
    {
        costs = new float[ChassisField.tags.Length];
        baseValue = new float[ChassisField.tags.Length];
        valuePerRank = new float[ChassisField.tags.Length];

        for (int i = 0; i < ChassisField.tags.Length; i++)
        {
            // The components tag is always skipped here because its JSON value is a list of
            // objects rather than a triplet, and skipped fields keep a base value and value per
            // rank of 0.
            if (!json.Contains(ChassisField.tags[i]) || ChassisField.tags[i] == ChassisField.components)
            {
                costs[i] = -1;
                continue;
            }


            JsonData dField = json[ChassisField.tags[i]];

            // Ints and doubles are both accepted, so [5, 2.5, 1] gives a cost of 5, a base value
            // of 2.5 and 1 per rank; any other JSON type leaves 0.
            if (dField[0].IsInt)
                costs[i] = (int)dField[0];
            else
                if (dField[0].IsDouble)
                    costs[i] = (float)((double)(dField[0]));

            if (dField[1].IsInt)
                baseValue[i] = (int)dField[1];
            else if (dField[1].IsDouble)
                baseValue[i] = (float)((double)(dField[1]));

            if (dField[2].IsInt)
                valuePerRank[i] = (int)dField[2];
            else if (dField[2].IsDouble)
                valuePerRank[i] = (float)((double)(dField[2]));
        }

        // A missing maxUniqueComponents becomes 0, replacing the -1 field initializer.
        if (!getInt(json, "maxUniqueComponents", out maxUniqueComponents))
            maxUniqueComponents = 0;

        //load the projectile guids
        if (json.Contains("projectiles") && json["projectiles"].IsArray)
        {
            JsonData projectiles = json["projectiles"];
            projectileGUIDs = new string[projectiles.Count];
            for (int i = 0; i < projectiles.Count; i++)
            {
                getString(projectiles, i, out projectileGUIDs[i]);
            }

        }


        if (json.Contains("components"))
        {

            JsonData comp = json["components"];
            components = new ChassisComponentData[comp.Count];
            for (int i = 0; i < comp.Count; i++)
            {
                JsonData c = comp[i];

                // Each component entry reads behaviour, baseLineRank and cost by direct cast.
                components[i].behaviour = (string)c["behaviour"];
                components[i].baseLineRank = (int)c["baseLineRank"];
                components[i].cost = (int)c["cost"];

            }

        }


        //automatic components

        if (json.Contains("autocomponents"))
        {
            JsonData comp = json["autocomponents"];
            autoComponents = new ChassisComponentData[comp.Count];
            for (int i = 0; i < comp.Count; i++)
            {
                JsonData c = comp[i];

                // Auto components read no cost, so their cost keeps its default.
                autoComponents[i].behaviour = (string)c["behaviour"];
                autoComponents[i].baseLineRank = (int)c["baseLineRank"];

            }
        }




    }

}

/// <summary>
/// Holds key names for chassis JSON and crafted-item data, plus lookup arrays that map tag indexes
/// to display names and value types.
/// </summary>
public class ChassisField
{
    //index
    public const string accuracy = "accuracy";
    public const string clipSize = "ClipSize";
    public const string components = "components";
    public const string critRate = "critRate";
    public const string damage = "DamageBase";
    public const string fireRate = "fireRate";
    public const string reloadTime = "reloadTime";
    public const string special = "special";
    public const string damageRange = "damageRange";

    //crafted item keys, as ComponentBasedTool reads them and ComponentBasedToolData writes them
    public const string cost = components;
    public const string rate = "DamageTypePierce";
    public const string pwr = "DamageTypeBuff";
    public const string compCount = "ComponentCount";
    public const string componentB = "ComponentGUID";
    public const string componentR = "ComponentRank";
    public const string projectileGUID = "ProjectileGUID";
    public const string componentSeed = "RandomSeed";
    public const string qualityRatio = "itemRank";
    public const string qualityValue = "skillFromBaseItem";

    //json
    public const string PART_FRAME_ID = "frameID";
    public const string PART_BARREL_ID = "barrelID";
    public const string PART_BUTT_ID = "buttID";
    public const string PART_CLIP_ID = "clipID";
    public const string PART_HANDLE_ID = "handleID";
    public const string PART_SCOPE_ID = "scopeID";
    public const string PART_UNDERGRIP_ID = "undergripID";


    /// <summary>
    /// Lists six part keys; PART_UNDERGRIP_ID is not included.
    /// </summary>
    public static string[] parts = new string[] 
    { 
        PART_FRAME_ID,
        PART_BARREL_ID,
        PART_BUTT_ID,
        PART_CLIP_ID, 
        PART_HANDLE_ID, 
        PART_SCOPE_ID
        
    };

    //these are for the data passed in [base cost, basePower, powerScale]
    public static string[] tags = new string[]{
        critRate, 
        damage, 
        damageRange,
        fireRate, 
        accuracy, 
        clipSize, 
        reloadTime,
        special,
        components
    };    

    /// <summary>
    /// Display labels in the same order as tags, so names[i] labels tags[i].
    /// </summary>
    public static string[] names = new string[] { 
        "Crit Rate",
        "Base Damage",
        "Damage Range",
        "Fire Rate", 
        "Accuracy",
        "Clip Size", 
        "ReloadTime",
        "Special",
        "ComponentRank"
    };

    //this must match length if string[] tags!
    public static CustomDataType[] fieldType = new CustomDataType[] {   CustomDataType.Int,
                                                                        CustomDataType.Int,
                                                                        CustomDataType.Int,
                                                                        CustomDataType.Int,
                                                                        CustomDataType.Float,
                                                                        CustomDataType.Float,
                                                                        CustomDataType.Float,
                                                                        CustomDataType.Float,
                                                                        CustomDataType.Int
                                                                    };
}
