/*
 * A behaviour for a passive dummy deployable, in the player faction with all collisions off and no
 * entity range. When its lifetime ends or health hits 0 it plays "close", and once that animation
 * shows its last frame the server kills it, while clients leave removal to the server.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Deployables", "DeployableDummy")]
public class DeployableDummy : ScriptedEntityBehaviour
{

	DeployableData data;
	private Deployable myDeployable;
	
	private bool unDeploy = false;

	public Timer myLifeTime = new Timer(0);
	private float lifeTime = 60;
	
	public DeployableDummy() : base()
	{
	}
	
	
	public override void init()
	{
		myDeployable = (Deployable)scriptedEntity;
		data = (DeployableData)myDeployable.data;
		myDeployable.health = data.health;
		myLifeTime.set(data.lifeTime);
		// A range of 0, so the dummy looks at no nearby entities.
		myDeployable.nearEntityRange = 0;
		
		scriptedEntity.factionID = (int)Faction.Player;
		scriptedEntity.mask = CollisionType.None;
		scriptedEntity.collides = Collides.Never;
		scriptedEntity.checkAgaints = CollisionType.None;

		base.init();
	}
	
	public override void update()
	{
		if (!unDeploy)
		{
			if (myLifeTime.expired() || myDeployable.health == 0)
			{
				myDeployable.SetAnimation("close");

				if (myDeployable.currentAnim != null)
					myDeployable.currentAnim.rewind();
				unDeploy = true;
			}
		}

		//destory deployer when closing animation is complete
		if (myDeployable.currentAnim == myDeployable.anims["close"] &&
		    myDeployable.currentAnim.frame == myDeployable.currentAnim.sequence.Length-1)
		{
			// Runs each frame until the kill takes effect.
			RemoveDeployable();
		}
		
		base.update();
		
	}

	/// <summary>
	/// Clients return early; only the server kills the dummy.
	/// </summary>
	public void RemoveDeployable()
	{
		//--server
		if (gc.net.IsClient) return;

		Deployable deployable = (Deployable)scriptedEntity;
		deployable.kill();
	}
	
}
