/*
 * Tracks current and maximum counts for six ammo types, indexed by the AmmoType value. Most
 * changes raise onAmmoChange with the new current and max. Amounts past the max are either clamped
 * away or, in AddAmmoCreateExtra, dropped near the player as an ammo item.
 */
using UnityEngine;

public class AmmoCache {

	/// <summary>
	/// Current counts start at 0, and every max starts at 65535.
	/// </summary>
	private int[] current = new int[6];
	private int[] max = new int[6]{65535, 65535, 65535, 65535, 65535, 65535};
    /// <summary>
    /// Slot 5 has no item, so surplus ammo of that type is simply discarded.
    /// </summary>
    private string[] ammoGUIDs = new string[6] {
        Strings.Tangible.proj_pulse,
        Strings.Tangible.proj_buckshot,
        Strings.Tangible.proj_kinetic,
        Strings.Tangible.proj_fuel,
        Strings.Tangible.proj_charge,
        string.Empty
    };

    public event OnAmmoChange onAmmoChange;

	public AmmoCache () {
	}

    public void SetAmmoMax(AmmoType ammoType, int newMax) {
        // Lowering the max also lowers a current count that is above it.
        max[(int)ammoType] = newMax;

        if(current[(int)ammoType] > newMax)
            current[(int)ammoType] = newMax;

        if(onAmmoChange != null)
            onAmmoChange(ammoType, current[(int)ammoType], max[(int)ammoType]); 
    }

	public bool AddAmmo(AmmoType ammoType, int amount) {
		int max = this.max[(int)ammoType];
		int cur = current[(int)ammoType];
		// A full slot refuses. Otherwise the result is clamped to [0, max]. With max 100 and
		// current 90, adding 20 gives 100 and returns true.
		if(max == cur)
			return false;
		current[(int)ammoType] = Mathf.Clamp(cur + amount, 0, max);
        if(onAmmoChange != null)
            onAmmoChange(ammoType, current[(int)ammoType], this.max[(int)ammoType]); 
		return true;
	}

    public bool AddAmmoCreateExtra(AmmoType ammoType, int amount, PlayerEntity player) {
        int cur = current[(int)ammoType];
        // With max 100, current 90 and amount 20, extra is 10. The slot becomes 100 and a
        // 10-charge item is dropped. It is spawned directly unless this is a client, which asks
        // the server through the local player instead.
        int extra = (cur + amount) - max[(int)ammoType];
        current[(int)ammoType] = Mathf.Clamp(cur + amount, 0, max[(int)ammoType]);
        if(extra > 0 && ammoGUIDs[(int)ammoType] != string.Empty) {
            Item ammo = new Item() {
                TangibleGUID= ammoGUIDs[(int)ammoType],
                Charges = extra
            };
            if(!gc.net.IsClient)
                WorldItem.CreateWorldItem(player.pos.x, player.pos.y, gc.game.currentWorld, ammo);
            else
                EGame.i.getLocalPlayer().Network.DropItem(player.pos.x, player.pos.y, ammo);
        }
        if(onAmmoChange != null)
            onAmmoChange(ammoType, current[(int)ammoType], max[(int)ammoType]); 
        // Returns true in every case, even when nothing was dropped.
        return true;
    }

	public int GetAmmoCurrent(AmmoType ammoType) {
		return current[(int)ammoType];
	}

    public int GetAmmoMax(AmmoType ammoType) {
        return max[(int)ammoType];
    }

	public bool CanConsume(AmmoType ammoType) {
		int max = this.max[(int)ammoType];
		int cur = current[(int)ammoType];
		// Returns true whenever the current count differs from the max.
		return max != cur;
	}

	public bool ConsumeAmmo(AmmoType ammoType, int amount) {
		int max = this.max[(int)ammoType];
		int cur = current[(int)ammoType];
		// Refuses rather than partially consuming. With current 3 and amount 5, it returns false
		// and nothing changes.
		if(cur - amount < 0)
			return false;
		current[(int)ammoType] = Mathf.Clamp(cur - amount, 0, max);
        if(onAmmoChange != null)
            onAmmoChange(ammoType, current[(int)ammoType], this.max[(int)ammoType]); 
		return true;
	}

    public void SetAmmo(AmmoType ammoType, int p) {
        // Writes the value as given, with no clamp and no onAmmoChange event.
        current[(int)ammoType] = p;
    }
}
