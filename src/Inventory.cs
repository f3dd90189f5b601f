/*
 * Adds an item to a player's holdings. Items whose tangible type is "Ammo" go into the AmmoCache,
 * and everything else goes into this sack through Insert. After a successful add, the local player
 * gets a banner, the server notifies the player's link, and a pickup sound plays.
 */
using Factories;
public class Inventory : Sack {
	
	public Inventory(int count) : base(count) {}
	
	public bool insertItem(PlayerEntity player, AmmoCache ammoCache, Item item, bool doMerge = true) {
		// Rejects null items and items with no database entry before anything else happens.
		if(item == null || item.getTangibleData() == null) return false;
		
		// The copy keeps the item as it was handed in, and the banners and network messages report
		// that copy.
		Item beforeItem = item.Copy();
		
		if(item.getTangibleData().type == "Ammo") {
			AmmoData ammoData = (AmmoData)item.getTangibleData();
			UnityEngine.Debug.Log("Requesting to add " + ammoData.ammoType + " " + item.Charges);
			System.Console.WriteLine("Requesting to add " + ammoData.ammoType + " " + item.Charges);

			// When the cache refuses the ammo, nothing is announced and false is returned.
			if(!ammoCache.AddAmmo(ammoData.ammoType, item.Charges)) return false;
			if(player == EGame.i.getLocalPlayer())
			{
				BannerTextUIAPI.AddItemBannerText(beforeItem);
			}
			// For ammo, the server sends both the ammo amount and a banner to the player.
			if(gc.net.IsServer)
			{
				player.playerLink.SendAddAmmo(ammoData.ammoType, beforeItem.Charges);
			}

			if(gc.net.IsServer)
			{
				player.playerLink.SendBannerMessage(beforeItem);
			}
			SoundInstance lootsfx = gc.system.sound.Play2D("metal_ding", 1);
			lootsfx.Volume = 0.3f;
		} else 
		{			
			if(!Insert(item, doMerge)) return false;
			if(player == EGame.i.getLocalPlayer())
			{
				BannerTextUIAPI.AddItemBannerText(beforeItem);
				ItemSlot.PlayDropSound(item);
			}

			if(gc.net.IsServer)
			{
				player.playerLink.SendBannerMessage(beforeItem);
			}
	
			SoundInstance lootsfx = gc.system.sound.Play2D("metal_ding", 1);
			lootsfx.Volume = 0.3f;
		}
		
		return true;
	}
}
