/*
 * Serializable record pairing a terrain type with depth, height, strength and iteration ranges.
 */
using System;

[Serializable]
public class ResourceRule
{
	public TerrainType terrainType;
	public Range planetoidDepthRatio;
	public Range planetoidHeightRatio;
	public Range worldDepthRatio;
	public Range strengthRange;
	public Range iterationRange;
}
