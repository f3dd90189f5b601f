/*
 * A chest that fills itself with loot the first time it is opened, using the "owc_gen" flag kept
 * in the placeable's custom data. Player-placed chests are marked generated at once and so never
 * roll loot. Saving rebuilds the custom data from the flag plus the non-empty slots, and loading
 * copies those slots back.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Placeables","OverworldChest")]
public class OverworldChest : Chest {

	bool Generated {
		get {
			bool ret = false;
			// If the key is missing, ret stays false, so a new chest counts as not generated.
			placeable.customData.get<bool>("owc_gen", out ret);
			return ret;
		}
		set {
			placeable.customData.set("owc_gen", value);
		}
	}

	public override void OnActivate(PlayerEntity activator)
	{
		if (!Generated)
		{
			// The flag is set before generating, so a second activation cannot roll loot again.
			Generated = true;
			GenerateLoot();
		}
		
		base.OnActivate(activator);
	}
	
	public override void OnPlaced(PlayerEntity placer){
		Generated = true;
	}

	// Save / Load //
	public override void OnPreSave() {
		bool generated = Generated;
		// Emptying the custom data clears stale item keys, so the flag is saved first and written
		// back afterwards.
		placeable.customData.empty();
		Generated = generated;
		
		for(int i = 0; i < sack.Count; ++i)
		{
			Item item = sack[i];
			// Only non-empty slots are stored, under "Item" plus the slot index. Any slot with no
			// key is left unchanged on load.
			if (!item.isEmpty())
				placeable.customData.add( "Item" + i, item);
		}
	}
	
	public override void OnPostLoad() {
		for(int i = 0; i < sack.Count; ++i)
		{
			Item item = null;
			if(placeable.customData.get<Item>("Item" + i, out item))
				sack[i].Set(item, false);
		}
	}
	
	private void GenerateLoot() {
		if (gc.net.IsClient)
			return;
		
		for(int i = 0; i < sack.Count; ++i)
		{
			// If any slot already has an item, the chest is treated as filled and no loot is
			// rolled.
			if (!sack[i].isEmpty()) {
				Generated = true;
				return;
			}
		}
		
		// p is the chest's y position as a fraction of world height. For example, y 300 in a
		// 1000-high world gives 0.3, which picks Loot50_Chest.
		float p = ((float)placeable.area[0].y) / placeable.world.height;
		string lootTable = "";
		if (p < 0.2f)
			lootTable = "Loot100_Chest";
		else if (p < 0.4f)
			lootTable = "Loot50_Chest";
		else
			lootTable = "Loot25_Chest";
		
		NestedLootTableData tableData = EGame.i.getDatabase().getTangible<NestedLootTableData>(lootTable);
		if (tableData != null) {
			// Requests 6 rolls from the nested table, and each result is inserted into the sack.
			var loot = tableData.getLoot(6, 0f);
			for (int i = 0; i < loot.Count; ++i)
			{
				sack.Insert(loot[i], true, true);
			}
		}
	}

	public override bool CanRemove(PlayerEntity remover)
	{
		// A chest cannot be removed until its loot has been generated.
		if (!Generated)
			return false;
		
		return base.CanRemove(remover);
	}
}
