/*
 * Builds a schematic definition from a JSON tangible entry and teaches that schematic to the
 * player when the item is activated. The constructor reads scalar fields with fallbacks, then
 * parses the optional requirements, field-core requirements and weighted chassis arrays, leaving
 * each array null when its key is absent. Activation learns the item's GUID into the player's
 * SchematicList as a saved schematic, removes one charge from the inventory and plays a learn
 * sound.
 */
using System;
using LitJson;
using UnityEngine;

[Factory("Tangibles", "schem")]
public class SchematicData : ToolData
{

    public string tab;
    public string category;
    public string result;
    public int count;
    public string requiredStationGUID;
    public CraftRequirement[] requirements;
    public WeightedTable<string> chassis;
    public CoreFieldRequirement[] coreFieldRequirements;
    public int scienceXPCost;
    public int scienceXPLearn;
    public int scienceXPCraft;

    public ConsumableType consumeableType = ConsumableType.NONE;

    public SchematicData(JsonData json) : base(json)
    {
        TangibleData.getString(json, "tab", out tab);
        TangibleData.getString(json, "category", out category);
        TangibleData.getString(json, "result", out result);
        // The trailing 1 is passed as the fallback, so a schematic with no count entry yields one
        // result item.
        TangibleData.getInt(json, "count", out count, 1);

        TangibleData.getInt(json, "cost", out scienceXPCost);
        // getInt reports whether the key was read; when it was not, learn and make XP fall back to
        // the ScienceXP globals (5 and 1 as initialised), copied here at construction.
        if (!TangibleData.getInt(json, "learn", out scienceXPLearn))
        {
            scienceXPLearn = ScienceXP.SCIENCE_PER_SCHEM;
        }
        if (!TangibleData.getInt(json, "make", out scienceXPCraft))
        {
            scienceXPCraft = ScienceXP.SCIENCE_PER_CRAFT;
        }

        TangibleData.getString(json, "stationreq", out requiredStationGUID);

        this.itemDefine = "SchematicDefine";



        // The return value of getCraftRequirement is not checked, so an entry that fails to parse
        // keeps whatever was filled before the failure, such as an amount without a type.
        if (json.Contains("requirements"))
        {

            var reqs = json["requirements"];

            requirements = new CraftRequirement[reqs.Count];

            for (int i = 0; i < reqs.Count; ++i)
            {

                getCraftRequirement(reqs, i, out requirements[i]);

            }
        }

        if (json.Contains("fieldcore_requirements"))
        {

            // The explicit LitJson casts throw when id is not a string or value is not an int, and
            // indexing throws when either key is missing.
            coreFieldRequirements = new CoreFieldRequirement[json["fieldcore_requirements"].Count];
            for (int i = 0; i < coreFieldRequirements.Length; ++i)
            {

                coreFieldRequirements[i].statID = (string)json["fieldcore_requirements"][i]["id"];
                coreFieldRequirements[i].statValue = (int)json["fieldcore_requirements"][i]["value"];

            }
        }

        if (json.Contains("chassis"))
        {

            var arr = json["chassis"];

            // Each id is added with its integer chance as its weight in the table.
            this.chassis = new WeightedTable<string>(arr.Count);

            for (int i = 0; i < arr.Count; ++i)
            {

                var entry = arr[i];

                this.chassis.AddEntry((string)entry["id"], (int)entry["chance"]);

            }
        }

        ConsumableType consType;

        // When getEnum reports failure, NONE is used, matching the field initialiser.
        if (!TangibleData.getEnum<ConsumableType>(json, "consumabletype", out consType))
        {

            consType = ConsumableType.NONE;

        }

        this.consumeableType = consType;

        this.behaviour = "SchematicUsageBehaviour";

    }

    /// <summary>
    /// Reads element index of a JSON array into requirement and returns false when the index is out
    /// of range, the element is not an object, or count or id is missing or mistyped; flavor is
    /// optional. On false the out value may be partly filled, because count is stored before id is
    /// checked.
    /// </summary>
    public static bool getCraftRequirement(JsonData data, int index, out CraftRequirement requirement)
    {

        requirement = new CraftRequirement();

        if (data.Count <= index) return false;

        if (data[index].IsObject)
        {
            if (data[index].Contains("count") && data[index]["count"].IsInt)
            {
                requirement.amount = (int)data[index]["count"];
            }
            else
            {
                return false;
            }

            if (data[index].Contains("id") && data[index]["id"].IsString)
            {
                requirement.type = (string)data[index]["id"];
            }
            else
            {
                return false;
            }

            if (data[index].Contains("flavor") && data[index]["flavor"].IsString)
            {
                requirement.flavor = (string)data[index]["flavor"];
            }

            return true;

        }
        else
        {

            return false;

        }
    }

    protected override void _OnActivateItem(Item item, PlayerEntity player)
    {

        Debug.Log("GOGOGO");

        // saved is true, so SchematicList.Flush writes this GUID into the save data.
        player.Container.getSchematics().Learn(item.TangibleGUID, true);
        player.Container.inventory.RemoveCharge(item.TangibleGUID, 1);
        gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("_unknown_learn"), player.pos);
    }
}
