/*
 * A loot table tangible loaded from a JSON "table" array. Each entry has a lootGUID, a percentage
 * chance, a quantity that defaults to 1, and a "table" flag that defaults to false and marks the
 * entry as another loot table. getLoot gives every entry an independent chance on each roll. It
 * recurses into nested tables, using the entry's quantity as their roll count, and merges all
 * items into stacks with AddItemToList. GetRandomGUID picks an entry uniformly, and
 * GetWeightedGUID picks one in proportion to its chance. A single static Random is shared by every
 * instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Factory("Tangibles","nestedLootTable")]
public class NestedLootTableData:TangibleData
{
    public NestedLootEntry[] table;
    public NestedLootTableData(LitJson.JsonData data):base(data)
    {
        if(data.Contains("table"))
        {
            // When the "table" key is absent, table stays null.
            table=new NestedLootEntry[data["table"].Count];
            for(int i=0;i<data["table"].Count;i++)
            {
                LitJson.JsonData loot=data["table"][i];
                table[i].lootGUID=(string)loot["lootGUID"];

                //I don't understand why a double reads out this way, so add in a thing to check type
                if(loot["chance"].IsInt)
                {
                    // A whole number such as 5 reads as an int, and 2.5 reads as a double. Both
                    // end up as a float chance.
                    table[i].chance=(int)loot["chance"];
                }
                else if(loot["chance"].IsDouble)
                {
                    table[i].chance=(float)(double)loot["chance"];
                }
                else{
                    Debug.Log("Loot Chance in "+guid+" should be an int or double. Error in "+table[i].lootGUID);
                    // A zero chance can still win a roll whenever NextDouble*100 minus percentMod
                    // comes out at 0 or less, for example when percentMod is positive.
                    table[i].chance=0;
                }
                if(loot.Contains("quantity"))
                {
                    // For an item entry, quantity is the upper bound of its random charge count.
                    // For a nested table, it is how many times that table is rolled.
                    table[i].quantity=(int)loot["quantity"];
                }
                else
                {
                    table[i].quantity=1;
                }
                if(loot.Contains("table"))
                {
                    table[i].isTable=(bool)loot["table"];
                }
                else
                {
                    table[i].isTable=false;
                }
            }
        }
    }
    static System.Random random=new System.Random();
    public int GetCount()
    {
        return table.Length;
    }

    /// <summary>
    /// Tops up existing stacks of the same GUID toward maxStack and appends whatever is left as a
    /// new stack. With maxStack 20, an existing stack of 15 and 10 new charges, the sum of 25 is
    /// not below 20, so 5 charges move across and the remaining 5 become a new entry.
    /// </summary>
    void AddItemToList(List<Item> lootItems,Item newItem)
    {
        // The scan stops as soon as the new item has no charges left.
        for(int a=0;a<lootItems.Count&&newItem.Charges>0;a++)
        {
            if(lootItems[a].TangibleGUID==newItem.TangibleGUID)
            {
                //if I can add it all to the stack
                if(lootItems[a].Charges+newItem.Charges<newItem.getTangibleData().maxStack)
                {
                    lootItems[a].Charges+=newItem.Charges;
                    newItem.Charges=0;
                }
                else//I can only add a portion
                {
                    int diff=newItem.getTangibleData().maxStack-lootItems[a].Charges;
                    lootItems[a].Charges+=diff;
                    newItem.Charges-=diff;
                }
            }
        }
        if(newItem.Charges>0)
        {
            lootItems.Add(newItem);
        }
    }
    public List<Item> getLoot(int rolls=1,float percentMod=0)
    {
        List<Item> lootItems=new List<Item>();
        for(int r=0;r<rolls;r++)
        {
            //loop through table
            for(int t=0;t<table.Length;t++)
            {
                if(table[t].isTable)//if this guid is a nest too go deeper
                {
                    // An entry wins when the roll minus percentMod is at most its chance. With
                    // chance 30 and percentMod 10, any roll below 40 wins, so percentMod raises
                    // the odds.
                    if((random.NextDouble()*100)-percentMod>table[t].chance)
                    {
                        //we lose... condolences
                        continue;
                    }

                    List<Item> loot=new List<Item>();
                    NestedLootTableData nest=EGame.i.getDatabase().getTangible<NestedLootTableData>(table[t].lootGUID);
                    if(nest!=null)
                    {
                        // The nested table is rolled quantity times with the same percentMod, and
                        // its items are merged one by one into the result.
                        loot=nest.getLoot(table[t].quantity,percentMod);
                        for(int i=0;i<loot.Count;i++)
                        {
                            AddItemToList(lootItems,loot[i]);
                        }
                    }

                }
                else if((random.NextDouble()*100)-percentMod<=table[t].chance)//else this is an item
                {
                    // Random.Next excludes its upper bound, so the charges fall between 1 and
                    // quantity inclusive.
                    Item item=new Item{TangibleGUID=table[t].lootGUID,Charges=random.Next(1,table[t].quantity+1)};
                    if(item==null||item.isEmpty())
                    {
                        Debug.Log("Error mapping loot to database. Bad item "+guid+"->"+table[t].lootGUID+" (1)");
                        // An empty item stops the remaining entries for this roll only; the next
                        // roll still runs.
                        break;
                    }
                    AddItemToList(lootItems,item);
                }
            }
        }
        return lootItems;
    }
    public string GetRandomGUID()
    {
        // Every entry has the same odds here, whatever its chance.
        int rand=random.Next(0,table.Length);
        return table[rand].lootGUID;
    }
    public string GetWeightedGUID()
    {
        float totalChance=0;
        for(int i=0;i<table.Length;i++)
        {
            totalChance+=table[i].chance;
        }
        // Chances of 10, 30 and 60 give a total of 100. A draw of 35 becomes 25 after the first
        // entry and -5 after the second, so the second entry is returned.
        float rand=random.Range(0,totalChance);
        for(int i=0;i<table.Length;i++)
        {
            rand-=table[i].chance;
            if(rand<=0)
            {
                return table[i].lootGUID;
            }
        }
        //shoudn't get here, but return boring stuff if it did
        return table[0].lootGUID;
    }
}
