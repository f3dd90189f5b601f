/*
 * A 64×64 block of liquid cells, with a live-cell count and a wake time.
 */
using UnityEngine;
using LibNoise;
using Lidgren.Network;
using System.Security.Cryptography;

public class LiquidSector {
	public int activeLiquids = 0;
	public float wakeTime = 0;
	public Liquid[] liquids = new Liquid[64 * 64];
}
