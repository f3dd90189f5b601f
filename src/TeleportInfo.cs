/*
 * Teleporter entry: integer id, name, float position and a state string.
 */
using UnityEngine;

public struct TeleportInfo
{
	public int id;
	public string name;
	public float posX;
	public float posY;
	public string state;
}
