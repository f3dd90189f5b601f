/*
 * Short schematic listing entry: guid, tab, category, name, icon and tier.
 */
using UnityEngine;

public struct SchematicSimpleInfo
{
	public string guid;
	public string tab;
	public string category;
	public string name;
	public ItemIconInfo icon;
	public int tier;
}
