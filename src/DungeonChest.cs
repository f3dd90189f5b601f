/*
 * A chest in a dungeon room that keeps its contents in the room's custom data, keyed by the
 * chest's first area cell as "x.y". Loot is rolled once per room on first activation, from the
 * dungeon's loot table for the room's depth, and marked with a generated flag. Items are loaded
 * when a player enters the room and saved when the chest is deallocated.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Placeables", "DungeonChest")]
public class DungeonChest : Chest
{
    DungeonRoom room = null;
    Dungeon dungeon = null;

    public int BuyingPower {
        get
        {
            int temp = 0;
            if (!placeable.customData.get<int>("maxPurchaseValue", out temp))
            {
                return 200;
            }
            return temp;
        }
    }

    /// <summary>
    /// MaxBuys, like BuyingPower, falls back to 200 when its key is missing, and Quantity falls
    /// back to 15.
    /// </summary>
    public int MaxBuys
    {
        get
        {
            int temp = 0;
            if (!placeable.customData.get<int>("maxAllowedBuys", out temp))
            {
                return 200;
            }
            return temp;
        }
    }

    public int Quantity
    {
        get
        {
            int temp = 0;
            if (!placeable.customData.get<int>("itemCount", out temp))
            {
                return 15;
            }
            return temp;
        }
    }


    void GenerateLoot()
    {
        if (room == null)
            return;

        // Prefix shared with SaveItems and LoadItems: a chest at cell 12,7 uses "12.7.generated"
        // and "12.7.item.0" onward.
        string key = this.placeable.area[0].x + "." + this.placeable.area[0].y;

        if (!room.customData.contains(key + ".generated"))
        {
            // The flag is set before rolling, so the room never rolls again, even if the loot
            // table lookup finds nothing.
            room.customData.set(key + ".generated", true);
            NestedLootTableData lootData = EGame.i.getDatabase().getTangible<NestedLootTableData>(dungeon.GetRoomLootTable(room.roomID));

            if (lootData != null)
            {
                // Quantity sets how many loot entries are requested; each is inserted into the
                // sack, which is then saved at once.
                var loot = lootData.getLoot(Quantity, 0);
                for (int i = 0; i < loot.Count; i++)
                {

                    this.sack.Insert(loot[i], true, true);
                }
                SaveItems();
            }
        }

    }

    void SaveItems()
    {
        if (room == null)
            return;

        string key = this.placeable.area[0].x + "." + this.placeable.area[0].y;

        for (int i = 0; i < this.sack.Count; i++)
        {
            // Each slot is stored under its own index, so LoadItems reads slot i back into slot i.
            room.customData.add(key + ".item." + i, this.sack[i]);
        }
    }

    void LoadItems()
    {
        if (room == null)
            return;

        string key = this.placeable.area[0].x + "." + this.placeable.area[0].y;

        // Only as many slots as the sack already has are restored; a slot with no saved entry
        // keeps its current item.
        for (int i = 0; i < this.sack.Count; i++)
        {
         
            Item item = null;
            if (room.customData.get<Item>(key + ".item." + i, out item))
            {
               this.sack[i].Set(item, false);
            }
        }
    }

    public override void OnDungeonPlayerEnter(PlayerEntity player)
    {
        if (EGame.i == null)
            return;
        // Room and dungeon are looked up only here, so an activation before any player enters
        // finds room null and rolls no loot.
        this.dungeon = this.placeable.getDungeon();
        this.room = this.placeable.getDungeonRoom();
        LoadItems();
    }

    public override void OnDeallocated()
    {
        if (EGame.i == null)
            return;
        SaveItems();
    }

    public override void OnActivate(PlayerEntity activator)
    {
        if (EGame.i == null)
            return;

        if (room != null)
        {
            GenerateLoot();
        }
        base.OnActivate(activator);
    }

}
