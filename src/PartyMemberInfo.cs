/*
 * Plain value snapshot of one party member: name, tooltip, id, range and leader flags, health,
 * shield and energy pairs, direction, distance and avatar.
 */
using UnityEngine;


public struct PartyMemberInfo
{
	public string name;
	public ElementLayoutInfo tooltip;
	public int id;
	public bool outOfRange;

	public bool leader;

	public float currentHealth;
	public float maxHealth;
	public float currentShield;
	public float maxShield;
	public float currentEnergy;
	public float maxEnergy;

	public float direction;
	public float distance;

	public AvatarInfo avatar;
}
