using System.Collections.Generic;
using LitJson;

/// <summary>
/// Loot bought with a buying power: each entry is a tangible GUID with its cost, bought once or again and again
/// </summary>
[Factory("Tangibles", "lootTable")]
public class LootTableData : TangibleData
{
    public string[] lootGUIDs;
    public int[] costs;
    public bool[] duplicatable;

    static System.Random random = new System.Random();

    public LootTableData(JsonData json) : base(json)
    {
        int count = json.Contains("loot") && json["loot"].IsArray ? json["loot"].Count : 0;
        lootGUIDs = new string[count];
        costs = new int[count];
        duplicatable = new bool[count];
        for (int i = 0; i < count; i++)
        {
            JsonData entry = json["loot"][i];
            getString(entry, "lootGUID", out lootGUIDs[i]);
            getInt(entry, "cost", out costs[i], 1);
            if (!getBoolean(entry, "duplicatable", out duplicatable[i]))
                duplicatable[i] = true;
        }
    }

    public int GetCount()
    {
        return lootGUIDs.Length;
    }

    public void AddLoot(ref PurchaseTable<string> store)
    {
        for (int i = 0; i < lootGUIDs.Length; i++)
            store.Add(costs[i], duplicatable[i], lootGUIDs[i]);
    }

    public string GetRandomGUID()
    {
        return lootGUIDs[random.Next(0, lootGUIDs.Length)];
    }

    public List<Item> getLoot(int buyingPower, int maxBuys)
    {
        PurchaseTable<string> store = new PurchaseTable<string>(GetCount());
        AddLoot(ref store);

        List<Item> items = new List<Item>();
        foreach (string lootGUID in store.Buy(buyingPower, maxBuys, true))
        {
            Item item = items.Find(i => i.TangibleGUID == lootGUID && i.Charges < i.getTangibleData().maxStack);
            if (item == null)
                items.Add(new Item { TangibleGUID = lootGUID });
            else
                item.Charges++;
        }
        return items;
    }
}
