/*
 * Byte-backed item locations: inventory 0, gear 1, toolbar 2, chest 3.
 */
using UnityEngine;

public enum SackType : byte
{
	InventoryItem,
	GearItem,
	ToolbarItem,
	ChestItem
}
