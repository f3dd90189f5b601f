/*
 * Status effect view data: guid, icon, stack count, lifetime and a tooltip layout.
 */
using UnityEngine;

public struct StatusEffectInfo
{
	public string guid;
	public string icon;
	public int stacks;
	public float lifeTime;

	public ElementLayoutInfo tooltip;
}
