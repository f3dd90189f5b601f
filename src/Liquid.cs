/*
 * One liquid cell, holding current mass, next-step mass, a skip flag, spread bias, type and
 * blocked sides.
 */
using UnityEngine;
using LibNoise;
using Lidgren.Network;
using System.Security.Cryptography;

public class Liquid {
    public byte mass;
    public byte new_mass;
    public bool changed;
    public LiquidBias bias = LiquidBias.None;
    public LiquidType type = LiquidType.Water;
    public PolarDirection blockedSide = PolarDirection.None;
}
