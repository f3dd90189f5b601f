/*
 * Drives a boss creature that fades into view, charges three psi points, then sprays projectiles
 * and spawns orb creatures. BaseCreature_OnInit builds the body and its attached effects at zero
 * alpha, and where the peer is not a client it starts a three-state machine. MasterBrainEntrance
 * waits for the fade, MasterBrainWildFirePrep lights the charge effects for five seconds, and
 * MasterBrainWildFire fires and spawns on timers. BaseCreature_Update runs on every peer and
 * drives the fade and charge visuals from phaseStorage and psiCharge, which travel to clients in
 * the update message. A room flag written on death keeps the boss from returning and powers a
 * tagged elevator.
 */
using System;
using UnityEngine;
using Jurassic;
using Jurassic.Compiler;
using Jurassic.Library;
using XInputDotNetPure;
using System.Linq;


/// <summary>
/// Boss creature registered with the creature factory. The state classes below cast their entity to
/// this type to reach its timers, points and helpers.
/// </summary>
[Factory("Creatures", "MasterBrain")]
// Brain Boss
public class MasterBrain : BaseCreature
{

	/// <summary>
	/// Fade progress copied from PhaseInTime.ratio() by WarpIn. Values below 1 keep the fade
	/// running, and MasterBrainEntrance waits for 1 or more before it enables damage. This value is
	/// also sent to clients.
	/// </summary>
	public float phaseStorage;
	public Timer PhaseInTime = new Timer(8);
	public int currentCreatures;
	/// <summary>
	/// Length of the charge phase before MasterBrainWildFire begins.
	/// </summary>
	public Timer tHypnoWildFirePrep = new Timer(5);
	/// <summary>
	/// Interval between CreateCreature attempts during MasterBrainWildFire.
	/// </summary>
	public Timer tHypnoWildFire = new Timer(15);
	/// <summary>
	/// MovementControl moves left while this timer runs, and sets it to 9 again once both direction
	/// timers have expired.
	/// </summary>
	public Timer tDirectionChangeLeft = new Timer(7);
	public Timer tDirectionChangeRight = new Timer(7);


	AnimationEffect AnimationPsiChargeOne;
	AnimationEffect AnimationPsiChargeTwo;
	AnimationEffect AnimationPsiChargeThree;
	public AnimationEffect Eye1;
	public AnimationEffect Eye2;
	public AnimationEffect Eye3;
	public AnimationEffect lLeg1, lLeg2, lLeg3, rLeg1, rLeg2, rLeg3;
	AnimationEffect lClaw, rClaw; //claws
	/// <summary>
	/// Body-relative muzzle offsets, assigned in BaseCreature_OnInit to the same spots as the three
	/// eyes. MasterBrainWildFire adds them to the entity position to get its firing points.
	/// </summary>
	public Vector2 PsiPoint1;
	public Vector2 PsiPoint2;
	public Vector2 PsiPoint3;
	public int eggNumber = 1;
	public ProjectileData psiProjectileData;
	public int currEggs;
	/// <summary>
	/// Gap between volleys in MasterBrainWildFire. With 0.15 that is at most about 6.7 volleys of
	/// three shots per second.
	/// </summary>
	public Timer tWildFire = new Timer(0.15);
	/// <summary>
	/// Cap on orb creatures counted near the boss; at this count CreateCreature stops spawning
	/// more.
	/// </summary>
	public int maxCreatures = 4;
	/// <summary>
	/// GUID of the creature that CreateCreature spawns. The counting loop compares against a
	/// literal copy of this string, so the two must change together.
	/// </summary>
	public string orbProjectile = "1bd921c6-f359-4d63-9f00-bf08ed0475b9";
	public CreatureData orbData;


	/// <summary>
	/// Set by MasterBrainWildFirePrep and sent to clients. While chargedUp is false, Update copies
	/// it onto the visibility of all three charge effects.
	/// </summary>
	public bool psiCharge = false;
	/// <summary>
	/// Latched by SetPsiCharg once the third charge effect is visible. After that, Update no longer
	/// touches the charge effects.
	/// </summary>
	public bool chargedUp = false;

	public override void BaseCreature_OnInit()
	{
		DungeonRoom room = base.GetDungeonRoom();
		if(room != null)
		{
			// A boss already killed in this room is removed at once instead of fighting again.
			// BaseCreature_OnMurdered writes this flag.
			if(room.customData.contains("xDead"))
			{
				UnityEngine.Debug.Log("IT's DEAD");
				scriptedEntity.kill();
				return;
			}
		}
	
		targetEntityTypeID = EntityType.Player;
		targetFactionID = 1;
		scriptedEntity.mask = CollisionType.B;
		scriptedEntity.checkAgaints = CollisionType.Both;
		scriptedEntity.name = "Prime Controller";
		scriptedEntity.useBossHealthBar = true;
		faceVelocity = false;
		faceMostHated = false;

		// Stays invulnerable until MasterBrainEntrance sees the fade finish. Gravity is off, so
		// vertical motion comes only from MovementControl's velocity changes.
		scriptedEntity.ignoreDamage = true;
		scriptedEntity.ignoreGravity = true;

		orbData= EGame.i.getDatabase().getTangible<CreatureData>(orbProjectile);

		SetAnimation("creatures/elder_thing_guard_2_idle.sprite");
		// The body starts invisible, and WarpIn raises this alpha together with the legs and eyes.
		scriptedEntity.currentAnim.alpha = 0;
		psiProjectileData = EGame.i.getDatabase().getTangible<ProjectileData>("37d09ba9-cbe5-4e28-bf0b-35147a4f3086");

		// Only peers that are not clients run the state machine. Clients follow through the synced
		// phaseStorage and psiCharge.
		if(!gc.net.IsClient)
		{
			this.FSM.ChangeState(MasterBrainEntrance.i);
		}

		// Each point is the entity origin (the negated offset) plus a fixed body position. For
		// example, PsiPoint2 lies 0.7 toward negative x and 0.5 toward negative y from that
		// origin.
		PsiPoint1 = new Vector2(-scriptedEntity.offset.x + 0.1F, -scriptedEntity.offset.y + 0.35F);
		PsiPoint2 = new Vector2(-scriptedEntity.offset.x + -0.7F, -scriptedEntity.offset.y + -0.5F);
		PsiPoint3= new Vector2(-scriptedEntity.offset.x + -1.5F, -scriptedEntity.offset.y + 0.35F);

		Eye1 = new AnimationEffect(-scriptedEntity.offset.x + 0.1F, -scriptedEntity.offset.y + 0.35F, "creatures/master_brain_eye.sprite", 64, 64, 0.066f, new int[1], true);
		Eye2 = new AnimationEffect(-scriptedEntity.offset.x + -0.7F, -scriptedEntity.offset.y + -0.5F, "creatures/master_brain_eye.sprite", 64, 64, 0.066f, new int[1], true);
		Eye3= new AnimationEffect(-scriptedEntity.offset.x + -1.5F, -scriptedEntity.offset.y + 0.35F, "creatures/master_brain_eye.sprite", 64, 64, 0.066f, new int[1], true);

		scriptedEntity.effects.addEffect(EffectDepth.Last, Eye1);
		scriptedEntity.effects.addEffect(EffectDepth.Last, Eye2);
		scriptedEntity.effects.addEffect(EffectDepth.Last, Eye3);
		Eye1.visible = true;
		Eye2.visible = true;
		Eye3.visible = true;
		Eye1.alpha = 0;
		Eye2.alpha = 0;
		Eye3.alpha = 0;
		// Starting the eyes on different frames keeps their looping animations out of step. Eye2
		// stays on its default frame.
		Eye1.setFrame(5);
		Eye3.setFrame(3);

		// The charge effects sit on the psi points and stay hidden until psiCharge turns them on
		// through Update.
		AnimationPsiChargeOne = new AnimationEffect(PsiPoint1.x, PsiPoint1.y, "creatures/spine_charge.sprite", 128, 128, 0.066f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
		AnimationPsiChargeTwo = new AnimationEffect(PsiPoint2.x, PsiPoint2.y, "creatures/spine_charge.sprite", 128, 128, 0.066f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
		AnimationPsiChargeThree = new AnimationEffect(PsiPoint3.x, PsiPoint3.y, "creatures/spine_charge.sprite", 128, 128, 0.066f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
		scriptedEntity.effects.addEffect(EffectDepth.Last, AnimationPsiChargeOne);
		scriptedEntity.effects.addEffect(EffectDepth.Last, AnimationPsiChargeTwo);
		scriptedEntity.effects.addEffect(EffectDepth.Last, AnimationPsiChargeThree);
		AnimationPsiChargeOne.setFrame(3);
		AnimationPsiChargeThree.setFrame(5);
		AnimationPsiChargeOne.visible = false;
		AnimationPsiChargeTwo.visible = false;
		AnimationPsiChargeThree.visible = false;


		// The left legs run toward positive x and are added at EffectDepth.First. The eyes and
		// charge effects use EffectDepth.Last.
		lLeg1 = new AnimationEffect(-scriptedEntity.offset.x + 1.5F, -scriptedEntity.offset.y +1.2F, "creatures/master_brain_arm_put.sprite",32, 32, 0.1f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
		lLeg2 = new AnimationEffect(-scriptedEntity.offset.x + 2.5F, -scriptedEntity.offset.y + 1.3F, "creatures/master_brain_arm_put.sprite", 32, 32, 0.1f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
		lLeg3 = new AnimationEffect(-scriptedEntity.offset.x + 3.5F, -scriptedEntity.offset.y + 1.2F, "creatures/master_brain_arm_put.sprite", 32, 32, 0.1f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
		scriptedEntity.effects.addEffect(EffectDepth.First, lLeg1);
		scriptedEntity.effects.addEffect(EffectDepth.First, lLeg2);
		scriptedEntity.effects.addEffect(EffectDepth.First, lLeg3);
		// The right legs mirror the left set at negative x and are flipped horizontally below.
		rLeg1 = new AnimationEffect(-scriptedEntity.offset.x -1.25F, -scriptedEntity.offset.y + 1.2F,"creatures/master_brain_arm_put.sprite", 32, 32, 0.1f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
		rLeg2 = new AnimationEffect(-scriptedEntity.offset.x -2.25F, -scriptedEntity.offset.y + 1.3F, "creatures/master_brain_arm_put.sprite", 32, 32, 0.1f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
		rLeg3 = new AnimationEffect(-scriptedEntity.offset.x -3.25F, -scriptedEntity.offset.y + 1.4F,"creatures/master_brain_arm_put.sprite", 32, 32, 0.1f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
		scriptedEntity.effects.addEffect(EffectDepth.First, rLeg1);
		scriptedEntity.effects.addEffect(EffectDepth.First, rLeg2);
		scriptedEntity.effects.addEffect(EffectDepth.First, rLeg3);
		lLeg1.visible = true;
		lLeg2.visible = true;
		lLeg3.visible = true;
		lLeg1.alpha = 0;
		lLeg2.alpha = 0;
		lLeg3.alpha = 0;
	
		rLeg1.visible = true;
		rLeg2.visible = true;
		rLeg3.visible = true;
		rLeg1.alpha = 0;
		rLeg2.alpha = 0;
		rLeg3.alpha = 0;
		rLeg1.flipX = true;
		rLeg2.flipX = true; 
		rLeg3.flipX = true;

		scriptedEntity.nav.mass = 5;





	}

	public override void BaseCreature_Update()
	{
	
		// Every peer runs this, so clients fade too. A received phaseStorage of 1 or more stops
		// the local fade.
		if(phaseStorage < 1)
		{
			WarpIn();
		}
		// SetPsiCharg is called for node 3 last, so by the time chargedUp latches, all three
		// effects already have the new visibility.
		if(!chargedUp)
		{
		SetPsiCharg(1,psiCharge);
		SetPsiCharg(2,psiCharge);
		SetPsiCharg(3,psiCharge);
		}

		MovementControl();
		
	
		lLeg1.update();
		lLeg2.update();
		lLeg3.update();
		rLeg1.update();
		rLeg2.update();
		rLeg3.update();
		Eye1.update();
		Eye2.update();
		Eye3.update();
		AnimationPsiChargeOne.update();
		AnimationPsiChargeTwo.update();
		AnimationPsiChargeThree.update();



	}

	/// <summary>
	/// Write order must match BaseCreature_OnReceiveUpdate exactly: a float, then a bool, then
	/// padding to the next byte boundary, because Lidgren writes a bool as a single bit.
	/// </summary>
	public override void BaseCreature_OnCreateUpdate(Lidgren.Network.NetOutgoingMessage msg)
	{
		msg.Write(phaseStorage);
		msg.Write(psiCharge);
		msg.WritePadBits();

	}

	/// <summary>
	/// Reads the fields in the same order that BaseCreature_OnCreateUpdate writes them, including
	/// the padding bits.
	/// </summary>
	public override void BaseCreature_OnReceiveUpdate(Lidgren.Network.NetIncomingMessage msg)
	{
		phaseStorage = msg.ReadFloat();
		psiCharge =  msg.ReadBoolean();
		msg.ReadPadBits();
	}

	public void MovementControl()
	{
		// Adds a vertical bob. Sin(time / 0.1) completes a cycle roughly every 0.63 seconds and,
		// at its peak, adds 1.3 to vel.y on that frame.
		scriptedEntity.vel.y += Mathf.Sin((float)gc.system.Time * 1f / .1f) * 1.3F;
		// Left movement wins while its timer runs, and the right timer is set to 10 on each such
		// frame. Once the left timer expires, the boss moves right at speed 5 until the right
		// timer also expires. Then the left timer is set to 9 and the cycle repeats.
		if(!tDirectionChangeLeft.expired())
		{
			scriptedEntity.vel.x = -5;
			tDirectionChangeRight.set(10);
		}
		else if(!tDirectionChangeRight.expired())
		{
			scriptedEntity.vel.x = 5;
			
		}
		else
		{
			tDirectionChangeLeft.set(9);
		}


	}

	/// <summary>
	/// Shows or hides one charge effect by node number 1 to 3; any other number changes nothing.
	/// The check below looks at the third effect whatever psiNode is, so the sound plays and
	/// chargedUp latches on the first call that finds node 3 visible.
	/// </summary>
	public void SetPsiCharg(int psiNode, bool charge)
	{
		switch(psiNode)
		{
			case 1:
				AnimationPsiChargeOne.visible = charge;
				break;
			case 2:
				AnimationPsiChargeTwo.visible = charge;
				break;
			case 3:
				AnimationPsiChargeThree.visible = charge;
				break;
		}
		if(AnimationPsiChargeThree.visible)
		{
			PlaySound("mechanized_thrash_grow1.sound",true);
			chargedUp = true;
		}


	}

	public void FirePsi(ProjectileData _projectileData, Vector2 _position)
	{
		Vector2 direction;
		// Each direction component is drawn independently from -1 to 1, for example (0.4, -0.9).
		// Shots therefore scatter in any direction from the given point at fire speed 8 and live
		// up to 15 seconds.
		direction.x = BaseCreature.rand.Range(-1f, 1f);
		direction.y = BaseCreature.rand.Range(-1f,1f);
		
		ProjectileConfig projectileConfig = new ProjectileConfig
		{
			position = _position,
			muzzleForward = direction,
			fireSpeed = 8f,
			maxLifeTime = 15f,
			brightness = 0.78f,
			lightRadius = 3f
		};
		base.FireProjectile(psiProjectileData, projectileConfig);



	}

	/// <summary>
	/// Applies one fade value to the body and to all nine leg and eye effects. The charge effects
	/// are left out and rely on visibility instead.
	/// </summary>
	public void WarpIn()
	{
		phaseStorage = PhaseInTime.ratio();

		scriptedEntity.currentAnim.alpha  = phaseStorage;
		lLeg1.alpha = phaseStorage;
		lLeg2.alpha = phaseStorage;
		lLeg3.alpha = phaseStorage;
		rLeg1.alpha = phaseStorage;
		rLeg2.alpha = phaseStorage;
		rLeg3.alpha = phaseStorage;
		Eye1.alpha = phaseStorage;
		Eye2.alpha = phaseStorage;
		Eye3.alpha = phaseStorage;



	}

	/// <summary>
	/// Counts nearby creatures whose data GUID matches the orb GUID. It spawns one more orb at the
	/// entity origin only if fewer than maxCreatures are present. With 3 orbs nearby and
	/// maxCreatures at 4, it spawns one, and the next call spawns none.
	/// </summary>
	public void CreateCreature()
	{
		
		currentCreatures = 0;
	
		foreach(Entity entity in scriptedEntity.nearEntities)
		{
			// Null entries are skipped, and non-creatures are filtered out before the cast to
			// Creature.
			if(entity == null) continue;

			if(entity.entityTypeID == EntityType.Creature)
			{

				if(((Creature)entity).data.guid == "1bd921c6-f359-4d63-9f00-bf08ed0475b9")
				{
				currentCreatures++;
				}

			}
			else
				continue;


		}
		
		if(currentCreatures < maxCreatures)
		{
	
			Creature creature = EGame.i.getCreatureFactory().Create(orbData, scriptedEntity.currentWorld, scriptedEntity.pos.x - scriptedEntity.offset.x,scriptedEntity.pos.y - scriptedEntity.offset.y, false);
		}

		
	}
	
	/// <summary>
	/// Records the death in the room's custom data so BaseCreature_OnInit kills any reloaded boss,
	/// then powers the placeable tagged platform_elevator_brain if one exists. Without a room,
	/// nothing is recorded and the elevator is not powered.
	/// </summary>
	public override void BaseCreature_OnMurdered(Entity murderer)

	{
		DungeonRoom room = base.GetDungeonRoom();
		if(room == null)
		{
			UnityEngine.Debug.Log("NO ROOM");
		}
		if(room == null)
			return;
		
			room.customData.set("xDead", true);
		Placeable elevator = base.scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag("platform_elevator_brain"); //make sure theres a tag on the actual placeable
		UnityEngine.Debug.Log("Seting Power to " + (elevator != null));
		if (elevator != null) { elevator.SetPowered(true); }
		

	}



}

/// <summary>
/// Entrance state. doEnter restarts the fade timer, and doExecute waits for phaseStorage to reach
/// 1, then enables damage and moves to MasterBrainWildFirePrep.
/// </summary>
public class MasterBrainEntrance : FState<BaseCreature>
{
	public static MasterBrainEntrance i = new MasterBrainEntrance();
	public void doEnter(FSM<BaseCreature> fsm, MasterBrain _entity)
	{
		((MasterBrain)_entity).PhaseInTime.reset();

	}
	public void doExecute(FSM<BaseCreature> fsm, MasterBrain _entity)
	{
		if(((MasterBrain)_entity).phaseStorage >= 1)
		{
				((MasterBrain)_entity).scriptedEntity.ignoreDamage = false;
			 fsm.ChangeState(MasterBrainWildFirePrep.i);
		}
		
	}
}

/// <summary>
/// Attack state. Every tWildFire interval it fires one shot from each of the three psi points, and
/// every tHypnoWildFire interval it tries to spawn an orb, resetting each timer after use.
/// </summary>
public class MasterBrainWildFire : FState<BaseCreature>
{
	public static MasterBrainWildFire i = new MasterBrainWildFire();
	public void doEnter(FSM<BaseCreature> fsm, MasterBrain _entity)
	{
		((MasterBrain)_entity).tHypnoWildFire.reset();

	}
	public void doExecute(FSM<BaseCreature> fsm, MasterBrain _entity)
	{

		if(((MasterBrain)_entity).tWildFire.expired())
		{
		((MasterBrain)_entity).FirePsi(_entity.psiProjectileData,_entity.scriptedEntity.pos + _entity.PsiPoint1);
		((MasterBrain)_entity).FirePsi(_entity.psiProjectileData,_entity.scriptedEntity.pos + _entity.PsiPoint2);
		((MasterBrain)_entity).FirePsi(_entity.psiProjectileData,_entity.scriptedEntity.pos + _entity.PsiPoint3);
		((MasterBrain)_entity).tWildFire.reset();
		}
	
		if(((MasterBrain)_entity).tHypnoWildFire.expired())
		{
			 ((MasterBrain)_entity).CreateCreature();
			((MasterBrain)_entity).tHypnoWildFire.reset();


		}
	}
}

/// <summary>
/// Charge state. doEnter restarts the prep timer and sets psiCharge, which Update turns into
/// visible charge effects. When the timer expires, the machine moves to MasterBrainWildFire.
/// </summary>
public class MasterBrainWildFirePrep : FState<BaseCreature>
{
	public static MasterBrainWildFirePrep i = new MasterBrainWildFirePrep();
	public void doEnter(FSM<BaseCreature> fsm, MasterBrain _entity)
	{
		((MasterBrain)_entity).tHypnoWildFirePrep.reset();

		((MasterBrain)_entity).psiCharge = true;
	}
	public void doExecute(FSM<BaseCreature> fsm, MasterBrain _entity)
	{

	
	
		if(((MasterBrain)_entity).tHypnoWildFirePrep.expired())
		{
			 fsm.ChangeState(MasterBrainWildFire.i);
		}
	}
}
