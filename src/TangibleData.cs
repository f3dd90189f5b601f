/*
 * Turns one item definition, a LitJson object, into typed fields, then serves as the item's
 * behaviour for activation, tooltips, icons, slots and crafting. The constructor reads everything
 * it needs up front through the static get* helpers. Each helper writes a default to its out
 * value, then returns true only when the key or index holds the expected JSON type, so a missing
 * or mistyped value leaves that default in place. The static entry points (OnActivateItem,
 * GetToolTip, AddItemTitle, GetItemIconInfo, GetItemSlotInfo) look up the item's own TangibleData
 * and call its virtual hook, so a subclass can override the protected underscore methods.
 */
using System;
using LitJson;
using UnityEngine;

public class TangibleData
{
    public uint uniqueID;
    public bool isUnique;
    public string name;
    public string desc;
    public string icon;
    public string asset;
    public string guid;
    public int maxStack;
    public int rank;
    public int tier;
    public int salvageQuality;
    public bool starter;
    public bool deathProof;
    public string refined;
    public string type;
    /// <summary>
    /// Starts empty, but the constructor overwrites it, and getString also writes an empty string
    /// when the key is missing, so it stays empty rather than null whenever the JSON is non-null.
    /// </summary>
    public string randomNameSet = string.Empty;
    public string itemDefine;
    public string behaviour = string.Empty;

    /// <summary>
    /// Kept after construction so the GetCustom* methods can read keys the constructor never copied
    /// into fields.
    /// </summary>
    public JsonData rootJson;

    public TangibleCustom customData;

    public string[] resourceTypes;

    public RefineAttribute[] refineAttributes;

    public WeightedTable<string> coreFields;

    /// <summary>
    /// Six slots, indexed by the PlayerUpgrade value cast from the loop counter in the constructor;
    /// entries stay 0 when their key is absent or not an int.
    /// </summary>
    public int[] upgradeRequirements = new int[6];

    public string product;

    public string[] metaStats;

    public string outfit;

    public bool noDrop;

    public TangibleData(LitJson.JsonData json)
    {
        // A null definition leaves every field at its initializer: strings and arrays null, with
        // randomNameSet and behaviour empty and upgradeRequirements six zeros.
        if (json == null)
        {
            return;
        }

        rootJson = json;

        getBoolean(rootJson, TangibleStrings.isUnique, out isUnique);
        getString(rootJson, TangibleStrings.guid, out guid);
        getString(rootJson, TangibleStrings.type, out type);
        getString(rootJson, TangibleStrings.random_names, out randomNameSet);
        getString(rootJson, TangibleStrings.name, out name);
        getString(rootJson, TangibleStrings.desc, out desc);
        getString(rootJson, TangibleStrings.icon, out icon);
        getString(rootJson, TangibleStrings.asset, out asset);
        getString(rootJson, TangibleStrings.behaviour, out behaviour);
        getString(rootJson, TangibleStrings.product, out product);
        getInt(rootJson, TangibleStrings.maxStack, out maxStack);
        getInt(rootJson, TangibleStrings.rank, out rank);
        // getInt writes 0 on failure, so the default of 1 is applied afterwards only when tier is
        // missing or not an int.
        if (!getInt(rootJson, TangibleStrings.tier, out tier))
            tier = 1;
        getInt(rootJson, TangibleStrings.salvageQuality, out salvageQuality);
        getBoolean(rootJson, TangibleStrings.starter, out starter);
        getString(rootJson, TangibleStrings.itemDefine, out itemDefine);
        getString(rootJson, TangibleStrings.refinedGUID, out refined);
        getBoolean(rootJson, TangibleStrings.deathProof, out deathProof);

        // customData is never left null for a non-null definition; an empty TangibleCustom stands
        // in when the key is absent.
        if (rootJson.Contains(TangibleStrings.custom))
            customData = new TangibleCustom(rootJson[TangibleStrings.custom]);
        else
            customData = new TangibleCustom();

        // coreFields stays null unless the key holds an array. Each entry's tag and weight are
        // read with direct casts, not the checked helpers, so every entry must carry a string tag
        // and an int weight.
        if (rootJson.Contains(TangibleStrings.coreFields) && rootJson[TangibleStrings.coreFields].IsArray)
        {
            coreFields = new WeightedTable<string>(rootJson[TangibleStrings.coreFields].Count);
            for (int i = 0; i < rootJson[TangibleStrings.coreFields].Count; i++)
            {
                coreFields.AddEntry((string)rootJson[TangibleStrings.coreFields][i][TangibleStrings.tag], (int)rootJson[TangibleStrings.coreFields][i][TangibleStrings.weight]);
            }
        }

        // resourceTypes stays null when absent, which _GetToolTip tests before listing resources;
        // a non-string element becomes an empty string.
        if (rootJson.Contains(TangibleStrings.resources) && rootJson[TangibleStrings.resources].IsArray)
        {
            JsonData obj = rootJson[TangibleStrings.resources];
            resourceTypes = new string[obj.Count];
            for (int i = 0; i < obj.Count; i++)
            {
                getString(obj, i, out resourceTypes[i]);
            }
        }

        // Key names are built from the enum value's name. For example, if PlayerUpgrade value 2
        // were named Foo, the key would be requirePrefix + "Foo" + upgradePostfix, and the result
        // would land in upgradeRequirements[2].
        for (int i = 0; i < 6; i++)
        {
            getInt(rootJson, TangibleStrings.requirePrefix + (PlayerUpgrade)i + TangibleStrings.upgradePostfix, out upgradeRequirements[i]);
        }

        getString(json, TangibleStrings.outfitGUID, out outfit);

        // Unlike resourceTypes, metaStats falls back to an empty array, so _GetToolTip can iterate
        // it without a null check.
        if (rootJson.Contains(TangibleStrings.metaStats) && rootJson[TangibleStrings.metaStats].IsArray)
        {
            metaStats = new string[rootJson[TangibleStrings.metaStats].Count];
            for (int i = 0; i < metaStats.Length; i++)
            {
                getString(rootJson[TangibleStrings.metaStats], i, out metaStats[i]);
            }
        }
        else
            metaStats = new string[0];

        getBoolean(rootJson, TangibleStrings.noDrop, out noDrop);
    }

    /// <summary>
    /// Reads any top-level key of the stored definition. A missing or mistyped key yields the
    /// getter's default: empty string, 0, false or Vector2.zero.
    /// </summary>
    public string GetCustomString(string name)
    {
        string result = string.Empty;
        getString(rootJson, name, out result);
        return result;
    }
    public float GetCustomFloat(string name)
    {
        float result = 0f;
        getFloat(rootJson, name, out result);
        return result;
    }
    public int GetCustomInt(string name)
    {
        int result = 0;
        getInt(rootJson, name, out result);
        return result;
    }
    public bool GetCustomBool(string name)
    {
        bool result = false;
        getBoolean(rootJson, name, out result);
        return result;
    }
    public Vector2 GetCustomVector2(string name)
    {
        Vector2 result = Vector2.zero;
        getVector2(rootJson, name, out result);
        return result;
    }

    /// <summary>
    /// Enum names are matched ignoring case. For example, "fire" parses to a member named Fire. A
    /// non-string element or an unknown name returns false with default(T).
    /// </summary>
    public static bool getEnum<T>(JsonData json, int index, out T val)
    {
        val = default(T);
        string s = string.Empty;
        if (!getString(json, index, out s))
            return false;

        try
        {
            val = (T)Enum.Parse(typeof(T), s, true);
            return true;
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Same parsing as the index overload. The one difference: a non-empty string that fails to
    /// parse is logged as an error, while a missing key fails silently.
    /// </summary>
    public static bool getEnum<T>(JsonData json, string tag, out T val)
    {
        val = default(T);
        string s = string.Empty;
        if (!getString(json, tag, out s))
            return false;

        try
        {
            val = (T)Enum.Parse(typeof(T), s, true);
            return true;
        }
        catch
        {
            if (s != string.Empty)
                Debug.LogError(TangibleStrings.misconfigured + (string)json[TangibleStrings.guid] + TangibleStrings.inColon + tag + TangibleStrings.typeColon + s + TangibleStrings.cantBeConverted + val.GetType());
            return false;
        }
    }
    public static bool getString(JsonData json, int index, out string val)
    {
        val = string.Empty;
        if (json.Count <= index)
            return false;
        if (!json[index].IsString)
            return false;
        val = (string)json[index];
        return true;
    }
    /// <summary>
    /// Returns false for a missing key, a JSON null or a non-string value, always leaving val as an
    /// empty string rather than null.
    /// </summary>
    public static bool getString(JsonData json, string tag, out string val)
    {
        val = string.Empty;
        if (!json.Contains(tag))
            return false;
        if (json[tag] == null)
            return false;
        if (!json[tag].IsString)
            return false;
        val = (string)json[tag];
        return true;
    }

    /// <summary>
    /// Returns an empty array, never null, on failure. Elements that are not strings become empty
    /// strings, so the result length always equals the JSON array length.
    /// </summary>
    public static bool getStringArray(JsonData json, string tag, out string[] val)
    {
        val = new string[0];
        if (!json.Contains(tag) || !json[tag].IsArray)
            return false;
        val = new string[json[tag].Count];
        for (int i = 0; i < val.Length; i++)
            getString(json[tag], i, out val[i]);
        return true;
    }
    /// <summary>
    /// Only values LitJson holds as int pass. A number written with a decimal point, such as 3.0,
    /// is held as a double and leaves defaultVal in place.
    /// </summary>
    public static bool getInt(JsonData json, string tag, out int val, int defaultVal)
    {
        val = defaultVal;
        if (!json.Contains(tag))
            return false;
        if (!json[tag].IsInt)
            return false;
        val = (int)json[tag];
        return true;
    }
    public static bool getInt(JsonData json, int index, out int val)
    {
        val = 0;
        if (json.Count <= index)
            return false;
        if (!json[index].IsInt)
            return false;
        val = (int)json[index];
        return true;
    }
    public static bool getInt(JsonData json, string tag, out int val)
    {
        val = 0;
        if (!json.Contains(tag))
            return false;
        if (!json[tag].IsInt)
            return false;
        val = (int)json[tag];
        return true;
    }
    /// <summary>
    /// Same shape as getStringArray: an empty array on failure, with non-int elements read as 0.
    /// </summary>
    public static bool getIntArray(JsonData json, string tag, out int[] val)
    {
        val = new int[0];
        if (!json.Contains(tag) || !json[tag].IsArray)
            return false;
        val = new int[json[tag].Count];
        for (int i = 0; i < val.Length; i++)
            getInt(json[tag], i, out val[i]);
        return true;
    }
    /// <summary>
    /// The int is narrowed without a range check, so values outside 0–255 wrap; for example, 300
    /// becomes 44.
    /// </summary>
    public static bool getByte(JsonData json, string tag, out byte val)
    {
        val = 0;
        if (!json.Contains(tag))
            return false;
        if (!json[tag].IsInt)
            return false;
        val = (byte)(int)json[tag];
        return true;
    }
    /// <summary>
    /// Accepts both double and int JSON numbers, so 5 and 5.0 both produce 5f. Strings and other
    /// types leave defaultVal.
    /// </summary>
    public static bool getFloat(JsonData json, string tag, out float val, float defaultVal)
    {
        val = defaultVal;
        if (!json.Contains(tag))
            return false;
        if (json[tag].IsDouble)
        {
            val = (float)(double)json[tag];
            return true;
        }
        if( json[tag].IsInt )
        {
            val = (int)json[tag];
            return true;
        }
        return false;
    }
    public static bool getFloat(JsonData json, string tag, out float val)
    {
        val = 0f;
        if (!json.Contains(tag))
            return false;
        if (json[tag].IsDouble)
        {
            val = (float)(double)json[tag];
            return true;
        }
        if (json[tag].IsInt)
        {
            val = (int)json[tag];
            return true;
        }
        return false;
    }
    /// <summary>
    /// Unlike the int and string index readers, this checks that json is an array and that the
    /// index is not negative.
    /// </summary>
    public static bool getFloat(JsonData json, int index, out float val)
    {
        val = 0f;
        if (!json.IsArray)
            return false;
        if (index < 0 || index >= json.Count)
            return false;
        if (json[index].IsDouble)
        {
            val = (float)(double)json[index];
            return true;
        }
        if (json[index].IsInt)
        {
            val = (int)json[index];
            return true;
        }
        return false;
    }
    /// <summary>
    /// Returns null, not an empty array, on failure, so callers must null-check. Non-numeric
    /// elements read as 0f.
    /// </summary>
    public static bool getFloatArray(JsonData json, string tag, out float[] val)
    {
        val = null;
        if (!json.Contains(tag) || !json[tag].IsArray)
            return false;
        val = new float[json[tag].Count];
        for (int i = 0; i < val.Length; i++)
            getFloat(json[tag], i, out val[i]);
        return true;
    }
    public static bool getBoolean(JsonData json, string tag, out bool val)
    {
        val = false;
        if (!json.Contains(tag))
            return false;
        if (!json[tag].IsBoolean)
            return false;
        val = (bool)json[tag];
        return true;
    }
    public static bool getBoolean(JsonData json, int index, out bool val)
    {
        val = false;
        if (json.Count <= index)
            return false;
        if (!json[index].IsBoolean)
            return false;
        val = (bool)json[index];
        return true;
    }

    /// <summary>
    /// Returns true once both x and y keys exist, even if a component is not numeric; that
    /// component then stays 0.
    /// </summary>
    public static bool getVector2(JsonData json, string tag, out Vector2 vec)
    {
        vec = new Vector2();
        if (!json.Contains(tag))
            return false;
        if (json[tag].IsObject && json[tag].Contains(TangibleStrings.x) && json[tag].Contains(TangibleStrings.y) )
        {
            getFloat(json[tag], TangibleStrings.x, out vec.x);
            getFloat(json[tag], TangibleStrings.y, out vec.y);
            return true;
        }
        return false;
    }
    public static bool getVector2(JsonData json, int index, out Vector2 vec)
    {
        vec = new Vector2();
        if (!json.IsArray)
            return false;
        if (json.Count <= index)
            return false;
        if (json[index].IsObject && json[index].Contains(TangibleStrings.x) && json[index].Contains(TangibleStrings.y))
        {
            getFloat(json[index], TangibleStrings.x, out vec.x);
            getFloat(json[index], TangibleStrings.y, out vec.y);
            return true;
        }
        return false;
    }

    /// <summary>
    /// info is null on failure. Each element is filled by getAnimation, which needs a frames key in
    /// every entry.
    /// </summary>
    public static bool getAnimations(JsonData json, string tag, out AnimationInfo[] info)
    {
        info = null;
        if (!json.Contains(tag))
            return false;
        if (!json[tag].IsArray)
            return false;
        info = new AnimationInfo[json[tag].Count];
        for (int i = 0; i < info.Length; i++)
            getAnimation(json[tag], i, out info[i] );
        return true;
    }
    /// <summary>
    /// The frames list is read by direct indexing, not checked, so an entry must contain frames.
    /// fps defaults to 0 and name to empty. loop is true only when the type string equals
    /// TangibleStrings.loop exactly.
    /// </summary>
    public static bool getAnimation(JsonData json, int index, out AnimationInfo info)
    {
        info = null;
        if (!json.IsArray)
            return false;
        if (json.Count <= index)
            return false;
        info = new AnimationInfo();
        getString(json[index], TangibleStrings.name, out info.name);
        getFloat(json[index], TangibleStrings.fps, out info.fps);
        JsonData fra = json[index][TangibleStrings.frames];
        info.frames = new int[fra.Count];
        for (int i = 0; i < fra.Count; i++)
            getInt(fra, i, out info.frames[i]);
        string loopVal = "";
        getString(json[index], TangibleStrings.type, out loopVal);
        info.loop = loopVal == TangibleStrings.loop;
        return true;
    }
    public static bool getAnimation(JsonData json, string name, out AnimationInfo info)
    {
        info = null;
        if (!json.Contains(name))
            return false;
        info = new AnimationInfo();
        getString(json[name], TangibleStrings.name, out info.name);
        getFloat(json[name], TangibleStrings.fps, out info.fps);
        JsonData fra = json[name][TangibleStrings.frames];
        info.frames = new int[fra.Count];
        for (int i = 0; i < fra.Count; i++)
            getInt(fra, i, out info.frames[i]);
        string loopVal = "";
        getString(json[name], TangibleStrings.type, out loopVal);
        info.loop = loopVal == TangibleStrings.loop;
        return true;
    }
    /// <summary>
    /// An attribute's position in attributeTags is its PlayerAttribute value, so tag i sets
    /// attrs[(PlayerAttribute)i]. Tags missing or non-numeric keep whatever new PlayerAttributes()
    /// holds.
    /// </summary>
    public static bool getPlayerAttributes(JsonData json, string tag, out PlayerAttributes attrs )
    {
        attrs = new PlayerAttributes();
        if (!json.Contains(tag))
            return false;
        if( !json[tag].IsObject )
            return false;
        for (int i = 0; i < PlayerAttributes.attributeTags.Length; i++)
        {
            if( json[tag].Contains(PlayerAttributes.attributeTags[i]))
            {
                float f = 0f;
                if (getFloat(json[tag], PlayerAttributes.attributeTags[i], out f))
                    attrs[(PlayerAttribute)((byte)i)] = f;
            }
        }
        return true;
    }
    /// <summary>
    /// Needs r, g and b; alpha defaults to 255 when absent. For example, {r:255,g:0,b:0} gives
    /// opaque red. An alpha present but not an int reads as 0.
    /// </summary>
    public static bool getColor32(JsonData json, string tag, out Color32 color)
    {
        color = new Color32();
        if (!json.Contains(tag))
            return false;
        if (json[tag].IsObject && json[tag].Contains(TangibleStrings.r) && json[tag].Contains(TangibleStrings.g) && json[tag].Contains(TangibleStrings.b))
        {
            getByte(json[tag], TangibleStrings.r, out color.r);
            getByte(json[tag], TangibleStrings.g, out color.g);
            getByte(json[tag], TangibleStrings.b, out color.b);
            if (json[tag].Contains(TangibleStrings.a))
                getByte(json[tag], TangibleStrings.a, out color.a);
            else
                color.a = 255;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The quest event is sent before the virtual hook runs. Items whose definition cannot be found
    /// do neither.
    /// </summary>
    public static void OnActivateItem(Item item, PlayerEntity player)
    {
        TangibleData data = item.getTangibleData();
        if (data == null)
            return;
        player.Stats.quests.SendGameEvent(QuestGameEvent.ActivatedItem, item);
        data._OnActivateItem(item, player);
    }
    protected virtual void _OnActivateItem(Item item, PlayerEntity player)
    {
    }

    /// <summary>
    /// Returns null when the item has no definition; otherwise it dispatches to the definition's
    /// own override.
    /// </summary>
    public static ElementLayout GetToolTip(Item item, bool addIcon = false)
    {
        TangibleData data = item.getTangibleData();
        if (data == null)
            return null;
        return data._GetToolTip(item, addIcon);
    }
    protected virtual ElementLayout _GetToolTip(Item item, bool addIcon)
    {
        ElementLayout toolTip = new ElementLayout();
        AddItemTitle(toolTip, item, addIcon);
        // A charge count line is shown only for stackable definitions (maxStack above 1) holding
        // more than one charge.
        if (item.getTangibleData() != null && item.getTangibleData().maxStack > 1 && item.Charges > 1)
            toolTip.AddParagraph(TangibleStrings.charges, TangibleStrings.count);
        toolTip.AddParagraph(item.getTangibleData().desc, null);
        string list = string.Empty;
        if( resourceTypes != null )
        {
            list += TangibleStrings.breakLine;
            string prefix = TangibleStrings.textRed;
            // Colours alternate starting with blue at index 0, so the initial red is always
            // replaced. For ["A","B","C"] this gives blue A, red B, blue C. A comma-space follows
            // every name but the last, inside its colour span.
            for (int i = 0; i < resourceTypes.Length; ++i)
            {
                if (i % 2 == 0)
                    prefix = TangibleStrings.textBlue;
                else
                    prefix = TangibleStrings.textRed;
                list += prefix + resourceTypes[i];
                if (resourceTypes.Length - 1 != i) list += TangibleStrings.commaSpace;
                list += TangibleStrings.endColor;
            }
            toolTip.AddParagraph( list , TangibleStrings.resources );
        }

        if (noDrop)
            toolTip.AddParagraph(TangibleStrings.noDropCap, TangibleStrings.noDrop);

        TangibleData data = item.getTangibleData();
        // Each GUID is looked up in the game database and the result's name and desc are used
        // directly.
        foreach (string guid in data.metaStats)
        {
            MetaStatData meta = EGame.i.getDatabase().getTangible<MetaStatData>(guid) as MetaStatData;
            toolTip.AddComponent(meta.name, meta.desc);
        }

        // The outfit's tooltip is nested by building a temporary Item with the outfit GUID and
        // going through the static GetToolTip, so the outfit definition's own override formats it.
        if (data.outfit != string.Empty)
        {
            var outfit = EGame.i.getDatabase().getTangible<OutfitData>(data.outfit);
            if (outfit != null)
            {
                Item alterItem = new Item();
                alterItem.TangibleGUID = data.outfit;
                toolTip.AddLayout(GetToolTip(alterItem));
            }
        }

        return toolTip;
    }

    public static void AddItemTitle(ElementLayout tooltip, Item item, bool addIcon = false)
    {
        TangibleData data = item.getTangibleData();
        if (data == null)
            return;
        data._AddItemTitle(tooltip, item, addIcon);
    }
    protected virtual void _AddItemTitle(ElementLayout tooltip, Item item, bool addIcon)
    {
        tooltip.AddItemTitle(item, addIcon, false);
    }
    public static ItemIconInfo GetItemIconInfo(Item item)
    {
        TangibleData data = item.getTangibleData();
        if (data == null)
            return new ItemIconInfo();
        return data._GetItemIconInfo(item);
    }
    /// <summary>
    /// The count text is blank for non-stackable definitions. The item's colour bytes become 0–1
    /// fractions, for example r = 128 gives hue ≈ 0.502.
    /// </summary>
    protected virtual ItemIconInfo _GetItemIconInfo(Item item )
    {
        string count = item.Charges + string.Empty;
        if ( item.getTangibleData().maxStack <= 1 )
            count = string.Empty;
        string icon = item.getTangibleData().icon;
        // A definition with no icon falls back to TangibleStrings.noIcon.
        if (icon == string.Empty)
            icon = TangibleStrings.noIcon;

        return new ItemIconInfo()
        {
            name = item.Name,
            icons = new string[] { icon, },
            count = count,
            width = 32,
            height = 32,
            hue = ((float)item.color.r)/255f, 
            sat = ((float)item.color.g) / 255f, 
            val = ((float)item.color.b) / 255f,
        };
    }

    public static ItemSlotInfo GetItemSlotInfo(Item item, bool addIcon = false)
    {
        TangibleData data = item.getTangibleData();
        if (data == null)
            return new ItemSlotInfo();
        return data._GetItemSlotInfo(item, addIcon);
    }
    /// <summary>
    /// Both parts go through the static entry points, so icon and tooltip overrides on the
    /// definition apply here too.
    /// </summary>
    protected virtual ItemSlotInfo _GetItemSlotInfo(Item item, bool addIcon)
    {
        return new ItemSlotInfo()
        {
            icon = GetItemIconInfo(item),
            tooltip = GetToolTip(item, addIcon).GetInfoObject()
        };
    }

    /// <summary>
    /// Charges are the schematic's per-craft count times the number of crafts, for example 3 × 5 =
    /// 15, narrowed to ushort so totals above 65535 wrap.
    /// </summary>
    public virtual Item craftItem(int count, SchematicData data, Sack resources)
    {
        Item item = new Item();
        item.TangibleGUID = data.result;
        item.Charges = (ushort)(data.count * count);
        // For unique items, a generated name is applied only when the result's definition names a
        // random name set, while every unique item gets a random 64-bit serial.
        if (isUnique)
        {
            if (item.getTangibleData().randomNameSet != string.Empty)
                item.name = MarkovNameGenerator.Name;
            item.serialID = gc.system.Get64BitRandom();
        }
        return item;
    }
}
