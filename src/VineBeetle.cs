/*
 * Sets up a beetle creature and tests whether a player is near. Init sets collision, gravity and
 * speed limits, and takes the wander speed from the data, or 5 by default. It adds a random bonus
 * of up to 5 and starts moving left or right at random. Only the server or a local game assigns
 * the wander state and the global hide state, and that global state polls ScaredCheck.
 */
using UnityEngine;

[Factory("Creatures", "VineBeetle")]
public class VineBeetle : BaseCreature
{
	public Timer jumpTimer = new Timer(1.5);
	public Timer jumpSoundCoolDown = new Timer(1.2);
	public Timer sleepCheck = new Timer(10.0);
	public Timer hideCheck = new Timer(4.0);
	public Timer scaredTimer = new Timer(0.5);
	public Timer footstepTimer = new Timer(0.25);
	public TraceResult lastTrace;
	public float wallGrindTime = 0f;
	public float speedVariation;
	public float WANDER_SPEED;
	public bool lastDirection = false;
	public bool hasJumped = false;
	public FormationHost currentlyEating;

	public override void BaseCreature_OnInit()
	{
		this.targetEntityTypeID = 2;
		this.scriptedEntity.mask = CollisionType.B;
		this.scriptedEntity.checkAgaints = CollisionType.Both;
		this.scriptedEntity.gravityFactor = 1f;
		this.scriptedEntity.maxVel = new Vector2(3f, 20f);
		faceMostHated = false;
		faceVelocity = true;

        if (!scriptedEntity.data.customData.getFloat("WanderSpeed", out WANDER_SPEED, WANDER_SPEED))
			WANDER_SPEED = 5.0f;

		// Example: a base of 5 with NextDouble 0.4 gives a wander speed of 7.
		WANDER_SPEED += (float)(rand.NextDouble()*5); 

		if (rand.NextDouble() > .5)
		{
			this.scriptedEntity.accel.x = -WANDER_SPEED;
		}
		else
		{
			scriptedEntity.accel.x = WANDER_SPEED;
		}

		SetAnimation("Idle");

		if (!gc.net.IsClient)
		{
			this.FSM.ChangeState(VineBeetleWander.i);
			this.FSM.SetGlobalState(VineBeetleGlobalHide.i);
		}
        // This range bounds the near-entity list that ScaredCheck scans.
        scriptedEntity.nearEntityRange = 7;
	}

	
	public bool ScaredCheck()
	{
		foreach (Entity nearEntity in scriptedEntity.nearEntities)
		{
			// The near-entity list is read as null-terminated: the first null ends the scan as not
			// scared.
			if (nearEntity == null)
				return false;

			if (nearEntity.entityTypeID == (int)EntityType.Player)
				return true;
		}
		return false;
	}
}
