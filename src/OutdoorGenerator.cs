/*
 * Places nine aluminium structure tiles at terrain cells [500, 491] through [500, 499], then
 * creates the exit portal at (492, 499).
 */
using UnityEngine;

[Factory("WorldGenerators","Outdoor")]
public class OutdoorGenerator : AlternateWorldGenerator {
	
	
	public override void DoProcess(object userData)
	{
		for(int i = 1; i < 10; i++) {
			terrain[500, 490 + i].foreground = TerrainType.StructureAluminum;
		}
		createExitPortal(userData, 492, 499);
		
	}

}
