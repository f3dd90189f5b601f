/*
 * Explicit values 0 to 7 for slot kinds, kept if members are reordered.
 */
using UnityEngine;

public enum SlotType
{
	Inventory = 0,
	Gear = 1,
	Toolbar = 2,
	Crafting = 3,
	Chest = 4,
	Placeable = 5,
	SingleItem = 6,
	Special = 7
}
