/*
 * Tracks a player's upgrades as a rank per upgrade tree in upgradeRanks and a flag per upgrade
 * index in receivedUpgrades. ApplyUpgrade raises a tree's rank by one, marks the index, hands out
 * the gifts of the UpgradeData for the new rank and raises onUpgrade. Load replays ApplyUpgrade
 * rank by rank in loading mode, while Receive, Flush and Send copy both arrays directly in one
 * layout: an Int32 per tree, then a Boolean per index. Attribute bonuses are added or removed
 * separately through LoadUpgradeAttributes, ApplyUpgradeAttribute and RemoveUpgradeAttribute.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Lidgren.Network;

public class UpgradeSet
{
    /// <summary>
    /// Cap checked by ApplyUpgrade and by UpgradeNet on received ranks.
    /// </summary>
    public const int UPGRADE_COUNT_PER_TREE = 10;
    public event OnPlayerUpgradeEvent onUpgrade;

    private PlayerEntity player;
    private int[] upgradeRanks = new int[6]; // total number of upgrades per tree.
    private bool[] receivedUpgrades = new bool[60]; // bit array of upgrades.
    /// <summary>
    /// Built on the first GetUpgradeData call and shared by every instance, one list per tree.
    /// </summary>
    private static List<UpgradeData>[] sortedUpgradeData = null;


    public void Setup(PlayerEntity player)
    {
        this.player = player;
    }

    public void Load(BinaryReader reader, SchematicList schematicList)
    {
        // Reads the layout Flush writes: an Int32 rank per tree, then the received flags.
        for (int i = 0; i < (int)PlayerUpgrade.Count; i++)
        {
            int value = reader.ReadInt32();
            for (int a = 0; a < value; a++)
            {
                // Replays each rank with loading true, which skips the achievement, quest event
                // and item gifts but still learns schematic gifts into schematicList and raises
                // onUpgrade; the flags read below overwrite the index-a marks this sets.
                ApplyUpgrade(a, (PlayerUpgrade)i, schematicList, true);
            }
        }

        for (int i = 0; i < receivedUpgrades.Length; i++)
        {
            receivedUpgrades[i] = reader.ReadBoolean();
        }

    }

    public void Receive(NetIncomingMessage reader)
    {
        // Ranks are set directly, so no gifts, events or onUpgrade run; the layout must match
        // Send.
        for (int i = 0; i < (int)PlayerUpgrade.Count; i++)
        {
            upgradeRanks[i] = reader.ReadInt32();
        }

        for (int i = 0; i < receivedUpgrades.Length; i++)
        {
            receivedUpgrades[i] = reader.ReadBoolean();
        }
    }

    public void Flush(BinaryWriter writer)
    {
        // Same layout as Send and as Load and Receive expect.
        for (int i = 0; i < (int)PlayerUpgrade.Count; i++)
        {
            writer.Write(upgradeRanks[i]);
        }

        for (int i = 0; i < receivedUpgrades.Length; i++)
        {
            writer.Write(receivedUpgrades[i]);
        }
    }

    public void Send(NetOutgoingMessage writer)
    {
        for (int i = 0; i < (int)PlayerUpgrade.Count; i++)
        {
            writer.Write(upgradeRanks[i]);
        }

        for (int i = 0; i < receivedUpgrades.Length; i++)
        {
            writer.Write(receivedUpgrades[i]);
        }
    }

    /// <summary>
    /// Returns how many upgrades have been aquired in this upgrade tree
    /// </summary>
    /// <param name="upgrade"></param>
    /// <returns></returns>
    public int GetUpgrade(PlayerUpgrade upgrade)
    {
        // Under ApplyUpgrade this ranges from 0 to UPGRADE_COUNT_PER_TREE.
        return upgradeRanks[(int)upgrade];
    }
    
    public static UpgradeData GetUpgradeData(PlayerUpgrade playerUpgrade, int rank)
    {
        if (sortedUpgradeData == null)
        {
            // parse and store upgrades sorted by power
            sortedUpgradeData = new List<UpgradeData>[(int)PlayerUpgrade.Count];
            List<UpgradeData> unsortedRawData = EGame.i.getDatabase().getTangibles<UpgradeData>();
            foreach (UpgradeData upgrade in unsortedRawData)
            {
                // The second underscore part of each guid names the tree, matched to PlayerUpgrade
                // ignoring case.
                var idParts = upgrade.guid.Split('_');
                PlayerUpgrade type = (PlayerUpgrade)Enum.Parse(typeof(PlayerUpgrade), idParts[1], true);
                if (sortedUpgradeData[(int)type] == null)
                {
                    sortedUpgradeData[(int)type] = new List<UpgradeData>();
                }
                sortedUpgradeData[(int)type].Add(upgrade);
            }

            var comparer = new UpgradeComparer();
            // Each tree must have at least one entry, since Sort is called on every tree's list.
            for (int t = 0; t < (int)PlayerUpgrade.Count; t++)
            {
                sortedUpgradeData[t].Sort(comparer);
            }
        }

        // rank is a zero-based position in the sorted list, not the guid suffix: with suffixes 1,
        // 2 and 3, rank 0 returns the entry ending in 1.
        return sortedUpgradeData[(int)playerUpgrade][rank];
    }


    /// <summary>
    /// Applies the next level of upgrade to this set for the player, one at a time, but can be modified
    /// manually. Will also send network packets.
    /// </summary>
    /// <param name="upgrade"></param>
    public void ApplyUpgrade(
        int upgradeIndex, 
        PlayerUpgrade upgrade,
        SchematicList schematicList = null,
        bool loading = false)
    {
        // A full tree logs an error and changes nothing, not even the received flag.
        if (upgradeRanks[(int)upgrade] >= UPGRADE_COUNT_PER_TREE)
        {
            UnityEngine.Debug.LogError("Upgrade Field of Study already has the maximum amount of upgrades applied: " + upgrade);
            return;
        }

        if (!loading)
        {
            // The achievement stat advances only on a non-server process for its own local player,
            // and never while loading.
            if (!gc.net.IsServer && player != null && EGame.i.getLocalPlayer() == player)
            {
                SteamAPI.CSteamAchievements_ProgressStat("ACH_UPGRADE_PLAYER");
            }
        }

        // The quest event is raised only on a non-client, carrying the index and tree.
        if (!loading && !gc.net.IsClient && player != null)
        {
            player.Stats.quests.SendGameEvent(QuestGameEvent.ReceivedTechUpgrade, new object[] { upgradeIndex, upgrade });
        }

        // upgradeIndex indexes the array directly, so it must be below its length.
        receivedUpgrades[upgradeIndex] = true; // Mark the index as active in our bit array.

        string gifts = String.Empty;

        // The rank rises before the lookup, so the data fetched is for the new rank: going from 2
        // to 3 reads the guid ending in _3.
        upgradeRanks[(int)upgrade]++;

        int index = upgradeRanks[(int)upgrade];
        UpgradeData data = EGame.i.getDatabase().getTangible<UpgradeData>("upgrade_" + upgrade.ToString().ToLower() + "_" + index);
        if (data != null)
        {
            // Appends a name and value line to gifts for each nonzero attribute bonus.
            for (int i=0; i < 49; i++)
            {
                PlayerAttribute type = (PlayerAttribute)((byte)i);
                if (data.attributes[type] == 0f)
                    continue;

                gifts += PlayerAttributes.attributeName[i] + ": " + data.attributes[type] + "\n";
            }

            if (data.gifts != null)
            {
                for (int i = 0; i < data.gifts.Length; i++)
                {
                    
                    TangibleData tangible = EGame.i.getDatabase().getTangible<TangibleData>(data.gifts[i]);

                    if (tangible == null)
                    {
                        continue;
                    }

                    gifts += tangible.name + "\n";
                    // Schematic gifts are learned even while loading, into schematicList when one
                    // is given and otherwise into the player's own schematics; other gifts become
                    // a one-charge item only outside loading.
                    if (tangible is SchematicData)
                    {
                        if (schematicList == null)
                        {
                            player.Container.getSchematics().Learn(data.gifts[i]);
                        }
                        else
                        {
                            schematicList.Learn(data.gifts[i]);
                        }
                    } else if (!loading)
                    {
                        Item item = new Item();
                        item.TangibleGUID = data.gifts[i];
                        item.Charges = 1;

                        // An item that does not fit in the inventory is spawned as a world item at
                        // the player's position in the current world.
                        if (!player.Container.getInventory().Insert(item, true, true))
                        {
                            EGame.i.getCurrentWorld().spawnEntity((int)EntityType.WorldItem, player.pos.x, player.pos.y, new WorldItemSettings()
                            {
                                item = item
                            });
                        }
                    }
                }
            }
        }

        // Fires for every successful step, including those Load replays.
        if (onUpgrade != null)
        {
            onUpgrade(this, upgrade);
        }
    }

    public void LoadUpgradeAttributes(PlayerAttributes attributes)
    {
        for (int i = 0; i < 6; i++)
        {
            // Adds the bonus of each acquired rank, counted from 1 to match the guid suffix.
            for (int a=0; a < upgradeRanks[i]; a++)
            {
                ApplyUpgradeAttribute((PlayerUpgrade)i, attributes, a + 1);
            }
        }
    }
    public void ApplyUpgradeAttribute(PlayerUpgrade upgrade, PlayerAttributes attributes, int rank)
    {
        UpgradeData data = EGame.i.getDatabase().getTangible<UpgradeData>("upgrade_" + upgrade.ToString().ToLower() + "_" + (rank));
        // A missing UpgradeData for that rank is skipped without error.
        if (data == null)
        {
            return;
        }
        attributes.Add(data.attributes);
    }

    public void RemoveUpgradeAttribute(PlayerUpgrade upgrade, PlayerAttributes attributes, int rank)
    {
        UpgradeData data = EGame.i.getDatabase().getTangible<UpgradeData>("upgrade_" + upgrade.ToString().ToLower() + "_" + (rank));
        if (data == null)
        {
            return;
        }
        attributes.Subtract(data.attributes);

    }


    /// <summary>
    /// Returns if the tech upgrade has been activated for a player.
    /// </summary>
    /// <param name="upgradeIndex"></param>
    /// <returns></returns>
    public bool HasUpgrade(int upgradeIndex)
    {
        return receivedUpgrades[upgradeIndex];
    }

    public bool CheckRequirements(int[] requirements)
    {
        // requirements needs one minimum per tree; any tree below its minimum fails, e.g. rank 2
        // against 3.
        for (int i = 0; i < (int)PlayerUpgrade.Count; i++)
        {
            if (upgradeRanks[i] < requirements[i])
            {
                return false;
            }
        }

        return true;
    }

    public void Reset()
    {
        for (int c = 0; c < (int)PlayerUpgrade.Count; c++)
        {
            // Subtracts each acquired rank's bonus from the local player's attributes, then zeroes
            // the rank and raises onUpgrade for that tree.
            for (int i = 0; i < upgradeRanks[c]; i++)
            {
                RemoveUpgradeAttribute((PlayerUpgrade)c, EGame.i.getLocalPlayer().Stats.attributes, i + 1);
            }

            upgradeRanks[c] = 0;
            if (onUpgrade != null)
            {
                onUpgrade(this, (PlayerUpgrade)c);
            }
        }

        for (int i = 0; i < 60; i++)
        {
            receivedUpgrades[i] = false;
        }
    }

    public int TotalAquired()
    {
        int total = 0;
        // Sum of the ranks of six trees.
        for (int i = 0; i < 6; i++)
        {
            total += upgradeRanks[i];
        }
        return total;
    }
}
