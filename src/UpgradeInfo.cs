/*
 * Upgrade name with integer current and max values and an array of tooltip layouts.
 */
using UnityEngine;

public struct UpgradeInfo
{
	public string upgrade;
	public int current;
	public int max;
	public ElementLayoutInfo[] tooltips;
}
