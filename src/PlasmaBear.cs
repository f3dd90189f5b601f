/*
 * Defines a bear creature whose behaviour runs through the PlasmaBearWander, PlasmaBearAttack,
 * PlasmaBearSmack and PlasmaBearBurst states, which call back into its helpers for range checks,
 * projectile fire and melee damage. Melee works in two steps. A state sets myAttackState.
 * BaseCreature_Update then deals the hit once attackBuffer has run out, and doDamage returns the
 * state to NOTATTACKING. The state machine is started only when not a client. myAttackState is
 * written and read as one byte in the network update, so both sides see the same attack state.
 */
using Lidgren.Network;
using Jurassic.Library;
using UnityEngine;

[FactoryAttribute("Creatures", "PlasmaBear")]
public class PlasmaBear : BaseCreature
{
	public Timer jumpTimer = new Timer(1.5);
	public Timer jumpSoundCoolDown = new Timer(1.2);
	public TraceResult lastTrace;
	/// <summary>
	/// Seconds spent pressed against a wall; the Wander and Attack states add the tick to it and
	/// turn the bear around once it passes their limit.
	/// </summary>
	public float wallGrindTime;
	public Timer blastCoolDown = new Timer(2);
	public float speedVariation;
	public float CHASE_SPEED;
	public float WANDER_SPEED;
	public bool lastDirection;
	public bool hasJumped = false;
	/// <summary>
	/// Set on the attack frame so the same frame reported on later updates does not start the
	/// attack twice; cleared by doDamage or by the Burst state's last frame.
	/// </summary>
	public bool attackLock = false;
	private ProjectileData projectileData;
	private AnimationEffect plasmaEffect;
	public bool attack;
	public Timer attackBuffer = new Timer(1);
	public PolarBearStateMsg myAttackState = PolarBearStateMsg.NOTATTACKING;
	public Timer moveLoopDelay = new Timer(1.0);
	
	public override void BaseCreature_OnInit()
	{
		targetFactionID = (int)Faction.Enemy;
		scriptedEntity.mask = CollisionType.B;
		scriptedEntity.checkAgaints = CollisionType.Both;
		scriptedEntity.gravityFactor = 1f;
		scriptedEntity.maxVel = new Vector2(9f, 20f);
		projectileData = (EGame.i.getDatabase().getTangible<ProjectileData>("ProjPlasmaBlast"));
		// getFloat returns false when the custom value is missing, and then the fixed default
		// applies.
		if (!scriptedEntity.data.customData.getFloat("ChaseSpeed", out CHASE_SPEED, CHASE_SPEED))
		{
			CHASE_SPEED = 20f;
		}
		if (!scriptedEntity.data.customData.getFloat("WanderSpeed", out WANDER_SPEED, WANDER_SPEED))
		{
			WANDER_SPEED = 10f;
		}
		// A random bonus gives each bear its own speeds: a wander speed of 10 ends between 10 and
		// 15, and a chase speed of 20 ends between 20 and 35.
		WANDER_SPEED = WANDER_SPEED + (float)(BaseCreature.rand.NextDouble() * 5.0);
		CHASE_SPEED = CHASE_SPEED + (float)(BaseCreature.rand.NextDouble() * 15.0);
		// The starting direction is a coin flip; the states later keep only the sign of accel.x
		// and replace its size.
		scriptedEntity.accel.x = (BaseCreature.rand.NextDouble() > 0.5) ? (-WANDER_SPEED) : WANDER_SPEED;
		SetAnimation("idle");
		if (!gc.net.IsClient)
		{
			
			this.FSM.ChangeState(PlasmaBearWander.i);
		}

	}

	public override void BaseCreature_Update()
	{
		// Once the delay runs out, the timer is reset and paused, so the loop sound starts only
		// once instead of every second.
		if (moveLoopDelay.expired())
		{
			moveLoopDelay.reset();
			moveLoopDelay.pause();
			PlayLoop(PlasmaBearStates.Loop);
		}

		// hasJumped is set while the bear is in the air and cleared again on landing.
		if (scriptedEntity.standing == false)
		{
			hasJumped = true;
		}

		// Keeps the blast effect facing the same way as the bear after it turns.
		if (plasmaEffect != null)
		{
			plasmaEffect.flipX = scriptedEntity.currentAnim.flipX;
		}


		if (scriptedEntity.standing && hasJumped)
		{

			hasJumped = false;
			}


		// The buffer is not restarted when a state sets myAttackState, so if it has already run
		// out the hit lands on the next update. doDamage clears the state after a hit, so each
		// attack state lands at most one hit.
		if (myAttackState == PolarBearStateMsg.ATTACKING && attackBuffer.expired())
		{
			doDamage(mostHated as Entity, 1);
			attackBuffer.reset();
		}
		if (myAttackState == PolarBearStateMsg.DOUBLEDMG && attackBuffer.expired())
		{
			doDamage(mostHated as Entity, 2);
			attackBuffer.reset();
		}
		}
		

	//Sync across server and client
	public override void BaseCreature_OnCreateUpdate(NetOutgoingMessage msg)
	{
		msg.Write((byte)myAttackState);
	}

	//Sync across server and client
	public override void BaseCreature_OnReceiveUpdate(NetIncomingMessage msg)
	{
		myAttackState = (PolarBearStateMsg)msg.ReadByte();
	}

	/// <summary>
	/// Deals attackDamage times dmgMod only when the bear is within 6 units of its most hated
	/// target with a clear line. Out of range the swing is still spent, because the lock and state
	/// are cleared either way. A null target returns before clearing them.
	/// </summary>
	public void doDamage(Entity other, int dmgMod)
	{
		EoSEntity entity = (EoSEntity)other;

		if (other == null)
		{
			return;
		}

		if (closeEnough(scriptedEntity, MostHated as Entity, 6f) && other != null && !other._killed)
		{
			entity.receiveDamage(this.CreatureData.attackDamageType, this.CreatureData.attackDamage * dmgMod, scriptedEntity, DamageInfo.None, true);
			PlaySound("BearSwoosh", true);
		}
		attackLock = false;
		myAttackState = PolarBearStateMsg.NOTATTACKING;
	}
	//*********************CLOSEENOUGH*****************************//

	public bool closeEnough(Entity entity, Entity target, float distance)
	{
		// Distance and ray are measured from the middle of the bear's box (pos plus half size) to
		// the target's pos. A null or killed target counts as out of reach, and so does any ray
		// hit under the laser-blocking test.
		Vector2 rEntity = entity.pos;
		rEntity = entity.pos + entity.size / 2f;

		if (target == null || target._killed)
		{
			return false;
		}
		if (Vector2.Distance(rEntity, target.pos) > distance)
		{
			return false;
		}
		float num = 0f;
		Point point;
		point = new Point();
		if (scriptedEntity.EOSWorld.collisionMap.raycastTest(rEntity.x, rEntity.y, target.pos.x - rEntity.x, target.pos.y - rEntity.y, true, new CollisionTest(scriptedEntity.EOSWorld.IsLaserWeaponBlocked), out num, out point))
		{
			return false;
		}
		return true;
	}
	//*****************************FIREFUNCTION************************************//

	public void Fire(float _rotation)
	{
		// The angle is in degrees: -90 gives (0, -1), the same sign the jump code uses for upward
		// speed.
		float num = _rotation * Mathf.Deg2Rad;
		Vector2 vector = new Vector2(Mathf.Cos(num), Mathf.Sin(num));

		Vector2 position = Vector2.zero;

		if (scriptedEntity.currentAnim.flipX == false)
		{
			position = scriptedEntity.pos - scriptedEntity.offset;
		}
		else
		{
			position = scriptedEntity.pos - scriptedEntity.offset;
		}
		ProjectileConfig projectileConfig = new ProjectileConfig
		{
			position = position,
			muzzleForward = vector,
			fireSpeed = 20f,
			maxLifeTime = 3f,
			brightness = 0.78f,
			lightRadius = 3f
		};

		FireProjectile(projectileData, projectileConfig);
		PlaySound(PlasmaBearStates.Blast, true);
	}

	//*******************************FIREFUNCTION***********************************//

	//*******************************BLASTEFFECT***********************************//

	public void BlastEffect()
	{
		// Both branches build the same six-frame, 192-pixel effect at 0.05 seconds a frame. It is
		// kept in plasmaEffect so Update can mirror its flip later.
		if (scriptedEntity.currentAnim.flipX == false)
		{

			plasmaEffect = new AnimationEffect(0.3f, 0.3f, "PlasmaBearBlast", 192, 192, 0.05f, new int[]
			{
				0,1,2,3,4,5
			},false);
			plasmaEffect.flipX = scriptedEntity.currentAnim.flipX;
		}

		else
		{
			plasmaEffect = new AnimationEffect(0.3f, 0.3f, "PlasmaBearBlast", 192, 192, 0.05f, new int[]
			{
				0,1,2,3,4,5
			},false);
			plasmaEffect.flipX = scriptedEntity.currentAnim.flipX;
		}
		scriptedEntity.effects.addEffect(EffectDepth.Last, plasmaEffect);
	}
}
//*******************************BLASTEFFECT***********************************//
