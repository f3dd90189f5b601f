/*
 * Reads a placeable's settings from JSON into PlaceableData, a ToolData that PlaceableGun uses to
 * aim and place it and that PlaceableFactory uses to choose its script. The constructor runs after
 * the base has read the same JSON. It fills each field from its key, falling back to defaults for
 * some, turns the fixtures name list into one flags value, and moves the base behaviour name into
 * placeableScript. CanPlace and HasProperty answer queries from these fields, and the tooltip adds
 * power-input lines when a power node GUID is set.
 */
using System;
using LitJson;
using UnityEngine;

[Factory("Tangibles", "placeable")]
public class PlaceableData : ToolData
{
    #region Fields

    public Vector2 renderOffset;
    public Vector2 requiredArea;
    public FixtureType fixtures;
    public bool recoverable;
    public bool needUpdate;
    public string placeableScript;
    public string powerNodeGUID;
    public bool damageDestroyable;
    public bool overworldOnly;
    public int maxHealth;
    public int minFunctionalHealth;
    public int disabledDamage;
    public bool playerFaction;
    public bool playerRepairable;
    public bool sleeps;
    public bool fragile;
    public float seedingDelay;
    public string tipInfo;
    public bool table;
    public float tableOffset;
    public string[] properties;
    public string placedSound;
    public string activateSound;
    public string deactivateSound;

    #endregion

    #region Constructors

    /// <summary>
    /// Runs after the ToolData base has read rootJson, so inherited fields such as behaviour are
    /// already set when this body reads them. Several keys differ from the field names:
    /// structNodeGUID, tip_info, render_offset, needupdate and table_offset.
    /// </summary>
    public PlaceableData(JsonData rootJson) : base(rootJson)
    {
        TangibleData.getString(rootJson, "structNodeGUID", out this.powerNodeGUID);
        TangibleData.getString(rootJson, "tip_info", out this.tipInfo);

        TangibleData.getFloat(rootJson, "seedingDelay", out this.seedingDelay);
        TangibleData.getBoolean(rootJson, "sleeps", out this.sleeps);
        TangibleData.getBoolean(rootJson, "fragile", out this.fragile);


        // Where a getter reports false, the field gets an explicit default: the flags below fall
        // back to false and the health values to 0.
        if (!TangibleData.getBoolean(rootJson, "overworldOnly", out this.overworldOnly))
        { this.overworldOnly = false; }

        if (!TangibleData.getBoolean(rootJson, "damageDestroyable", out this.damageDestroyable))
        { this.damageDestroyable = false; }

        if (!TangibleData.getBoolean(rootJson, "playerFaction", out this.playerFaction))
        { this.playerFaction = false; }

        // Unlike the other flags, playerRepairable falls back to true when the key is not read.
        if (!TangibleData.getBoolean(rootJson, "playerRepairable", out this.playerRepairable))
        { this.playerRepairable = true; }

        if (!TangibleData.getInt(rootJson, "maxHealth", out this.maxHealth))
        { this.maxHealth = 0; }

        if (!TangibleData.getInt(rootJson, "minFunctionalHealth", out this.minFunctionalHealth))
        { this.minFunctionalHealth = 0; }

        if (!TangibleData.getInt(rootJson, "disabledDamage", out this.disabledDamage))
        { this.disabledDamage = 0; }

        TangibleData.getVector2(rootJson, "requiredArea", out this.requiredArea);



        TangibleData.getVector2(rootJson, "render_offset", out this.renderOffset);

        TangibleData.getBoolean(rootJson, "recoverable", out this.recoverable);
        TangibleData.getBoolean(rootJson, "needupdate", out this.needUpdate);
        TangibleData.getBoolean(rootJson, "table", out this.table);
        TangibleData.getFloat(rootJson, "table_offset", out this.tableOffset);

        TangibleData.getString(rootJson, "placedSound", out this.placedSound);
        TangibleData.getString(rootJson, "activateSound", out this.activateSound);
        TangibleData.getString(rootJson, "deactivateSound", out this.deactivateSound);

        if (rootJson.Contains("fixtures"))
        {
            // Each entry must be a string naming a FixtureType member, otherwise the cast or
            // Enum.Parse throws. The names are OR-ed together, so ["Floor", "Ceiling"] yields
            // Floor | Ceiling.
            for (int i = 0; i < rootJson["fixtures"].Count; i++)
            {
                this.fixtures |= (FixtureType)System.Enum.Parse(typeof(FixtureType), (string)rootJson["fixtures"][i]);
            }
        }

        // The base behaviour name moves into placeableScript, which PlaceableFactory.Create hands
        // to its script factory, and behaviour is then set to "none".
        this.placeableScript = behaviour;
        this.behaviour = "none";

        if (rootJson.Contains("properties") && rootJson["properties"].IsArray)
        {
            this.properties = new string[rootJson["properties"].Count];

            for (int i = 0; i < this.properties.Length; ++i)
            {
                TangibleData.getString(rootJson["properties"], i, out this.properties[i]);
            }
        }
        else
        {
            // A missing or non-array properties value leaves an empty array, so HasProperty can
            // loop without a null check.
            this.properties = new string[0];
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Only overworldOnly is checked here. PlaceableGun calls this after the world's own fit test,
    /// and because it is virtual, subclasses can add rules.
    /// </summary>
    public virtual bool CanPlace(PlayerEntity placer, EdgeDynamicWorld world, int x, int y)
    {
        //check overworldonly
        if (this.overworldOnly && world != EGame.i.getOverworld())
            return false;

        return true;
    }

    /// <summary>
    /// A linear, case-sensitive ordinal match against the names read from properties; an empty
    /// array gives false.
    /// </summary>
    public bool HasProperty(string checkProperty)
    {
        for (int i = 0; i < this.properties.Length; ++i)
        {
            if (this.properties[i] == checkProperty)
            {
                return true;
            }
        }

        return false;
    }

    protected override ElementLayout _GetToolTip(Item item, bool addIcon)
    {
        var el = base._GetToolTip(item, addIcon);

        // Reads powerNodeGUID from the item's own data rather than from this instance. A null or
        // empty GUID adds no power lines.
        if (((PlaceableData)item.getTangibleData()).powerNodeGUID != null
         && ((PlaceableData)item.getTangibleData()).powerNodeGUID != string.Empty)
        {
            el.AddParagraph("pwr_node", "power_input");

            el.AddParagraph("indicator_data_header", "power_input");
        }

        return el;
    }

    #endregion
}

/////////////////////////////////////////////////////////////////////////
/////////////////////////////////////////////////////////////////////////
/////////////////////////////////////////////////////////////////////////

[Factory("Dialog", "PlaceableDialog")]
public class PlaceableDialog : Conversation
{
    public Placeable placeable;

    #region Constructors

    public PlaceableDialog() : base()
    { }

    #endregion
}
