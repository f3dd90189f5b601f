/*
 * Rift behaviour that, on the server, spawns a pylon creature near the rift point. Activating the
 * pylon removes the rift, and removing the rift kills the pylon.
 */
using UnityEngine;

[Factory("Rifts", "Pylon")]
public class PylonRift : RiftBehaviour
{
	private Creature pylon;
	
	public override void OnCreate()
	{
		rift.ShowCircle = true;
		if(!gc.net.IsClient)
		{
			// The pylon is placed 0.5 left of and 2.5 below the rift point.
			pylon = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>("ent_creature_pylon"),rift.world, rift.Point.x - 0.5f, rift.Point.y-2.5f);
			
			pylon.OnEntityActivate += OnPylonActivated;
		}
	}
	
	private void OnPylonActivated(PlayerEntity activator)
	{
		rift.Remove();
	}
	
	public override void OnRemove()
	{
		if(pylon!=null)
		{
			pylon.kill();
		}
	}
}
