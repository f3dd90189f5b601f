/*
 * Defines a tool component that adds accuracy to the owning player, and a record of player
 * unlocks. EnhancedCalibrated adds (int)(rank × 1.35) accuracy on equip and subtracts the same
 * amount on unequip. EnhanceUnlocks listens to research, tech upgrade and schematic events and
 * records a typed text entry for each. It raises onUnlocked for new and loaded entries and
 * serializes the list as a version, a count and type/text pairs.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// INCREASE ACCURACY
/// </summary>
[SingletonSet("ToolComponents", "EnhancedCalibrated")]
public class EnhancedCalibrated : ToolComponent
{
    public EnhancedCalibrated()
        : base()
    {
    }

    public override string[] BlackList
    {
        get { return new string[]{}; }
    }

    public override string GetName(int rank) { return "Enhanced Calibrated XT"; }
    /// <summary>
    /// Shows the same truncated bonus as equipping gives: rank 3 gives 4.05, shown and applied as
    /// +4.
    /// </summary>
    public override string GetDescription(int rank) { return "+" + (int)(rank * 1.35f); }

    public override void OnUnequipped(ToolComponentData data)
    {
        PlayerEntity player = (PlayerEntity)data.owner;

        PlayerAttributes attributes = new PlayerAttributes();
        // Subtracts exactly what OnEquipped added, provided the rank has not changed since
        // equipping.
        attributes[PlayerAttribute.Accuracy] = (int)(data.rank * 1.35f);

        player.Stats.attributes.Subtract(attributes);

        base.OnUnequipped(data);
    }

    public override void OnEquipped(ToolComponentData data)
    {
        PlayerEntity player = (PlayerEntity)data.owner;

        PlayerAttributes attributes = new PlayerAttributes();
        attributes[PlayerAttribute.Accuracy] = (int)(data.rank * 1.35f);

        player.Stats.attributes.Add(attributes);
    }
}




public class EnhanceUnlock
{
    public UnlockType type;
    public string text;
}

public class EnhanceUnlocks
{
    private const ushort CURRENT_VERSION = 0x0000;

    private List<EnhanceUnlock> unlocks = new List<EnhanceUnlock>();

    public event OnUnlocked onUnlocked;
    public event onCallback onCleared;

    public EnhanceUnlocks()
    { }

    public void Setup(PlayerEntity player)
    {
        // Unsubscribing first means repeated Setup calls on the same player leave a single
        // subscription per event.
        player.Stats.research.onChange -= OnResearchChange;
        player.Stats.upgradeSet.onUpgrade -= OnTechUpgrade;
        player.Container.schematicList.onLearned -= OnSchematicLearned;

        player.Stats.research.onChange += OnResearchChange;
        player.Stats.upgradeSet.onUpgrade += OnTechUpgrade;
        player.Container.schematicList.onLearned += OnSchematicLearned;
    }

    void OnSchematicLearned(string guid)
    {
        SchematicData data = EGame.i.getDatabase().getTangible<SchematicData>(guid);
        if (data == null) return;
        Add(UnlockType.Schematic, "Learned " + data.name);
    }

    void OnTechUpgrade(UpgradeSet upgrades, PlayerUpgrade changed)
    {
        // Looks up data for the level one below the upgrade's current value, so a value of 3 reads
        // entry 2.
        UpgradeData data = UpgradeSet.GetUpgradeData(changed, upgrades.GetUpgrade(changed) - 1);
        if (data == null) return;
        Add(UnlockType.TechUpgrade, "Upgraded " + data.name);
    }

    void OnResearchChange(KnowledgeCategory category, uint newXPAmount, bool rankChange)
    {
        // Only rank changes are recorded; plain XP gains are ignored.
        if (!rankChange) return;
        Add(UnlockType.Research, "Upgraded " + category);
    }

    public void Load(System.IO.BinaryReader reader)
    {
        // The version is read but not checked. Entries are appended to the existing list, and
        // onUnlocked fires for each one as it is read.
        ushort version = reader.ReadUInt16();
        int count = reader.ReadInt32();

        for (int i = 0; i < count; i++)
        {
            EnhanceUnlock unlock = new EnhanceUnlock();
            unlock.type = (UnlockType)reader.ReadByte();
            unlock.text = reader.ReadString();
            unlocks.Add(unlock);

            if (onUnlocked != null)
                onUnlocked(unlock.type, unlock.text);
        }
    }

    public void Flush(System.IO.BinaryWriter writer)
    {
        // The layout must match Load: a ushort version, an int count, then a byte type and a
        // length-prefixed string for each entry.
        writer.Write(CURRENT_VERSION);
        writer.Write(unlocks.Count);

        for (int i = 0; i < unlocks.Count; i++)
        {
            writer.Write((byte)unlocks[i].type);
            writer.Write(unlocks[i].text);
        }
    }

    public void Clear()
    {
        unlocks.Clear();
        if (onCleared != null) onCleared();
    }

    public void Add(UnlockType type, string text)
    {
        unlocks.Add(new EnhanceUnlock { type = type, text = text });
        if (onUnlocked != null) onUnlocked(type, text);
    }
}
