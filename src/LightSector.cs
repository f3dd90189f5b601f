/*
 * Holds per-sector lighting data: a sector ID, a time value and a linked list of dynamic lights.
 */
using System.Collections.Generic;
using UnityEngine;
using LibNoise;
using Lidgren.Network;
using System.Security.Cryptography;

public class LightSector {
	public float time = 0;
	public int sectorID = 0;
	public LinkedList<DynamicLight> lightmap = new LinkedList<DynamicLight>();
}
