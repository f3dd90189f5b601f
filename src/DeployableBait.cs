/*
 * A behaviour for a bait deployable, in the player faction with all collisions off, that draws
 * enemies. While active, the server adds 50 hate toward it to each nearby enemy creature when
 * hateTimer has expired. When its lifetime ends or health hits 0 it plays "close", and once that
 * animation shows its last frame the bait is killed.
 */
using UnityEngine;

[Factory("Deployables", "DeployableBait")]
public class DeployableBait : ScriptedEntityBehaviour
{
	DeployableData data;
	private Deployable myDeployable;

	private bool unDeploy = false;

	public Timer myLifeTime = new Timer(0);
	private float lifeTime = 60;

	private Timer hateTimer = new Timer(1);
	
	public DeployableBait() : base()
	{

	}
	
	
	public override void init()
	{	
		myDeployable = (Deployable)scriptedEntity;
		data = (DeployableData)myDeployable.data;

		myDeployable.health = data.health;
		myLifeTime.set(data.lifeTime);
		// Fixed at 50, ignoring the data's nearEntityRange.
		myDeployable.nearEntityRange = 50;

		scriptedEntity.factionID = (int)Faction.Player;
		// No collision mask, response or checks, so nothing can hit the bait.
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

				Debug.Log("Bait should be leaving");

			}

		}
		if (myDeployable.currentAnim == myDeployable.anims["close"])
			Debug.Log ("last time was: "+myDeployable.currentAnim.frame);
		//destory deployer when closing animation is complete
		if (myDeployable.currentAnim == myDeployable.anims["close"] &&
		    myDeployable.currentAnim.frame == myDeployable.currentAnim.sequence.Length-1)
		{
			RemoveDeployable();
		}
		
		// Only when not a client, and only before closing starts.
		if (!gc.net.IsClient && !unDeploy && hateTimer.expired())
		{
			for (int i=0;i<myDeployable.nearEntities.Length;i++)
			{
				// Reads nearEntities as already filled, stopping at the first null.
				if (myDeployable.nearEntities[i] == null) break;
				if (myDeployable.nearEntities[i].factionID != (int)Faction.Enemy) continue;
				if (myDeployable.nearEntities[i].entityTypeID == (sbyte)EntityType.Creature)
				{
					// Hate is added only if the creature's script is a BaseCreature.
					BaseCreature creature = (BaseCreature)((Creature)myDeployable.nearEntities[i]).script;

					if (creature != null)
					{
						creature.AddHate(myDeployable,50);
					}
				}
			}
		}
		base.update();
		
	}


	public void RemoveDeployable()
	{
		Debug.Log ("hi there, im removing you!");
		
		Deployable deployable = (Deployable)scriptedEntity;
		deployable.kill();

	}


}
