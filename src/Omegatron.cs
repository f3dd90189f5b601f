/*
 * Runs a multi-part boss creature: OnInit builds a body entity with arm, jaw, eye and darkness
 * sprites, and Update redraws them and applies fist contact damage each frame. A set of
 * state-machine states moves the boss, fires orb creatures, and switches it into a doom phase
 * below a quarter of its health. The non-client side starts the state machine and checks health,
 * while clients replay the lighting intro directly. Arm vectors, jaw state and mode flags travel
 * through the paired create/receive update methods, and screen shake and slam damage travel as
 * event messages. Tagged world placeables open and light one of three bunkers, and a room flag set
 * on death stops the boss from appearing in that room again.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Creatures", "Omegatron")]
public class Omegatron : BaseCreature
{
	/// <summary>
	/// Index of the bunker whose hatch is open, or -1 when none is. BunkerBoot sets it, and Update
	/// closes that bunker and sets it back to -1 once bunkerBootDelay expires.
	/// </summary>
	private int bootBunker = -1;
	private Timer lightFlicker = new Timer(4);

	public Omegatron()
	{
	}

	/// <summary>
	/// Scratch buffer that getEntitiesInRange fills by ref in Update. DoEntitiesDamage reads it
	/// only up to the first null slot.
	/// </summary>
	private Entity[] entities = new Entity[16];

	/// <summary>
	/// Limits fist contact damage to one check per 0.1 second interval, because Update resets the
	/// timer after each check.
	/// </summary>
	private Timer damageTimer = new Timer(.1f);

	/// <summary>
	/// One second after BunkerBoot resets this timer, Update closes the booted bunker's hatch and
	/// turns off its lights.
	/// </summary>
	private Timer bunkerBootDelay = new Timer(1);
	
	public override void BaseCreature_OnMurdered(Entity murderer)
	{
		// Without a room there is nowhere to record the kill, so the achievement scan is skipped
		// too.
		DungeonRoom room = GetDungeonRoom();
		if (room == null)
			return;
		
		// OnInit checks for this key, so a boss created later in the same room kills itself
		// straight away.
		room.customData.set("omegaKilled", true);
		
		// Scans the full world rectangle and sets the achievement only if the local player entity
		// is found among the stepped entities.
		scriptedEntity.EOSWorld.getEntitiesInAreaStep(0.0f, 0.0f,
                                                      (float)scriptedEntity.EOSWorld.width,
                                                      (float)scriptedEntity.EOSWorld.height,
                                                      (entity) => {
			if (EGame.i.getLocalPlayer() == entity) {
				SteamAPI.CSteamAchievements_SetAchievement("OMEGA_MURDER");
				return false;
			}
			return true;
		});
	}
	
	public override void BaseCreature_OnInit()
	{
		// A room already flagged by OnMurdered ends setup here, before any sprites or states are
		// created.
		DungeonRoom room = GetDungeonRoom();
		if(room != null && room.customData.contains("omegaKilled") ) {
			Debug.Log("NOT SPAWNING OMEGA, KILLED BEFORE");
			scriptedEntity.kill();
			return;
		}

		scriptedEntity.anims.Add("default", new Animation(
			new AnimationSheet("Creatures/Omegatron_Move", 192, 224, "omega_move"), 0.1f,
			new int[] { 0 }, true));
		
		scriptedEntity.currentAnim = scriptedEntity.anims["default"];
		
		//Set Hitbox information
		scriptedEntity.size = new Vector2(5, 7)- Vector2.one;
		scriptedEntity.offset = -scriptedEntity.size / 2;
		scriptedEntity.collides = Collides.Never;
		scriptedEntity.mask = CollisionType.B;
		scriptedEntity.ignorePlatforms = true;
		scriptedEntity.useNaviator = true;
		scriptedEntity.ignoreTerrain = true;

		// Damage stays off until the appear sequence turns the lights on and sets this back to
		// false.
		scriptedEntity.ignoreDamage = true;
		
		scriptedEntity.ignoreGravity = true;
		scriptedEntity.nav.mass = 6f;
		
		scriptedEntity.name = "omegatron";
		scriptedEntity.useBossHealthBar = true;

		aggroRange = 100;
		faceMostHated = false;

		// The arm and jaw constructors read scriptedEntity.offset to place their sprites, so they
		// must run after the hitbox setup.
		leftArm = new OmegatronArm(this, true);
		rightArm = new OmegatronArm(this, false);
		jaw = new OmegatronJaw(this);

		// Arms and jaw stay hidden until OmegatronAppearState.innerExecute reveals them.
		leftArm.Visible = false;
		rightArm.Visible = false;
		jaw.Visible = false;

		darkness = new AnimationEffect(-scriptedEntity.offset.x, -scriptedEntity.offset.y, "SpriteEffects/omegatron_darkness", 128, 128, 0.066f, new int[] { 0 }, true);
		darkness.anim.scaleRatio = 8;
		scriptedEntity.effects.addEffect(EffectDepth.Last, darkness);

		// eyeSFX is attached to the entity, but globalEyes below is added to the world's effects
		// at NoLight depth. globalEyes therefore uses world coordinates and is repositioned every
		// Update.
		eyeSFX = new AnimationEffect(-scriptedEntity.offset.x, -scriptedEntity.offset.y + 0.5f, "SpriteEffects/omegatron_open", 128, 64, 0.066f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
		eyeSFX.visible = false;
		scriptedEntity.effects.addEffect(EffectDepth.Last, eyeSFX);
		
		//Shift the sprite into place
		if(!gc.net.IsClient)
			scriptedEntity.pos += scriptedEntity.offset + new Vector2(0, 10);
		
		globalEyes = new AnimationEffect(scriptedEntity.pos.x, scriptedEntity.pos.y,
		                                 "SpriteEffects/omegatron_open",
		                                 128, 64, 0.066f,
		                                 new int[] { 0, 1, 2, 3, 4, 5 }, true);
		globalEyes.visible = false;
		// With offset (-2,-3) this puts the eyes at pos + (2, 3.5), which is the same point eyeSFX
		// uses relative to the entity.
		globalEyes.pos = scriptedEntity.pos - scriptedEntity.offset + new Vector2(0, 0.5f);
		scriptedEntity.EOSWorld.spriteEffects.addEffect(EffectDepth.NoLight, globalEyes);
		
		// Clients never enter this state; instead they call innerExecute directly from Update.
		if(!gc.net.IsClient)
			FSM.ChangeState(OmegatronAppearState.i);
		
		// pickedBunker starts at 0, so this first pick is 1 for rolls of 0 or 1 and 2 for a roll
		// of 2.
		pickedBunker = PickBunker();

		CollectBunkers();
		
		Debug.Log("instantiating bunker lights");
		
		// Switches the key's power on and straight back off, the same pulse pattern
		// SpawnBunkerPlatform uses.
		Placeable bunkerKey = scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag("OmegaBunkerPowerKey");
		if(bunkerKey != null) {
			bunkerKey.SetPowered(true);
			bunkerKey.SetPowered(false);
		}
		
		// 0.5 × 3.34 gives about 1.67 seconds of random light flicker before innerExecute first
		// turns the lights off.
		timer.set(0.5f * 3.34f);
	}
	
	/// <summary>
	/// Indexed 0 to 2 to match PickBunker's range; CollectBunkers maps index i to tags ending in
	/// i+1.
	/// </summary>
	private OmegaBunker[] bunkers = new OmegaBunker[3];

	/// <summary>
	/// World y threshold for damage: slam damage skips entities with y above it, and fists only hit
	/// while the hand's y is below it.
	/// </summary>
	private float bunkerDepth = 284;

	/// <summary>
	/// Returns a bunker index from 0 to 2 that differs from the current pickedBunker; the caller
	/// must store it. A roll equal to the current value advances cyclically 0→1→2→0, so with
	/// pickedBunker 2 a roll of 2 returns 0.
	/// </summary>
	public int PickBunker()
	{
		int bunkerChoice = 0;
		bunkerChoice = rand.Next(0, 3);
		if (bunkerChoice == pickedBunker)
		{
			if (bunkerChoice == 0) 
			{
				bunkerChoice = 1;
				return bunkerChoice;
			}
			if (bunkerChoice == 1) 
			{
				bunkerChoice = 2;
				return bunkerChoice;
			}
			if (bunkerChoice == 2) 
			{
				bunkerChoice = 0;
				return bunkerChoice;
			}
		}
		return bunkerChoice;
		
	}

	/// <summary>
	/// Looks up each bunker's placeables by tag, numbered 1 to 3. It must run before any SetBunker,
	/// SpawnBunkerPlatform or SetAlertScreen call, because those index into bunkers and
	/// alertScreen.
	/// </summary>
	private void CollectBunkers() {

		alertScreen = scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag("OmegaBunkerPowerScreen");
		
		for (int i = 0; i < 3; i++) {
			bunkers[i] = new OmegaBunker() {
				outterLights = new Placeable[] {
					scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag("OmegaBunkerLight" + (i + 1)),
					scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag("OmegaBunkerOuterLight" + (i + 1))
				},
				upperHatch = scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag("OmegaBunkerHatchA" + (i + 1)),
				lowerHatch = scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag("OmegaBunkerHatchB" + (i + 1)),
				platformPower = scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag("OmegaBunkerPowerSource" + (i + 1))
			};
		}
	}
	
	public void SetAlertScreen(bool on) {
		alertScreen.SetPowered(on);
	}
	
	/// <summary>
	/// Switches both of the bunker's light placeables together.
	/// </summary>
	public void SetBunkerLight(int index, bool light) {
		foreach(Placeable placeable in bunkers[index].outterLights)
			placeable.SetPowered(light);
	}
	
	/// <summary>
	/// The upper and lower hatch always share one power state.
	/// </summary>
	public void SetBunkerHatch(int index, bool open) {
		bunkers[index].upperHatch.SetPowered(open);
		bunkers[index].lowerHatch.SetPowered(open);
	}
	
	public void SpawnBunkerPlatform(int index) {
		bunkers[index].platformPower.SetPowered(true);
		bunkers[index].platformPower.SetPowered(false);
	}
	
	/// <summary>
	/// Copies pickedBunker into bootBunker, so Update closes the right bunker a second later even
	/// if pickedBunker has changed in the meantime.
	/// </summary>
	public void BunkerBoot() {
		bunkerBootDelay.reset();
		
		bootBunker = pickedBunker;
		SetBunkerHatch(bootBunker, true);
		SpawnBunkerPlatform(bootBunker);
	}
	
	/// <summary>
	/// Writes eight floats, then five bools. OnReceiveUpdate must read them back in exactly this
	/// order.
	/// </summary>
	public override void BaseCreature_OnCreateUpdate(NetOutgoingMessage msg) {
		msg.Write(leftArm.reachVector.x);
		msg.Write(leftArm.reachVector.y);
		msg.Write(leftArm.shoulderVector.x);
		msg.Write(leftArm.shoulderVector.y);

		msg.Write(rightArm.reachVector.x);
		msg.Write(rightArm.reachVector.y);
		msg.Write(rightArm.shoulderVector.x);
		msg.Write(rightArm.shoulderVector.y);

		msg.Write(jaw.Open);
		msg.Write(jaw.Charging);
		msg.Write(doomMode);
		msg.Write(fistingMode);
		msg.Write(chargedFist);
		
		// The bools are packed as single bits, so this pads the message out to a byte boundary;
		// ReadPadBits on the receiving side mirrors it.
		msg.WritePadBits();
	}
	
	public override void BaseCreature_OnReceiveUpdate(NetIncomingMessage msg) {
		leftArm.reachVector.x = msg.ReadFloat();
		leftArm.reachVector.y = msg.ReadFloat();
		leftArm.shoulderVector.x = msg.ReadFloat();
		leftArm.shoulderVector.y = msg.ReadFloat();

		rightArm.reachVector.x = msg.ReadFloat();
		rightArm.reachVector.y = msg.ReadFloat();
		rightArm.shoulderVector.x = msg.ReadFloat();
		rightArm.shoulderVector.y = msg.ReadFloat();

		// Going through SetOpen and SetCharge lets the client animate the jaw slide and keep the
		// charge state hidden-safe, instead of only setting flags.
		jaw.SetOpen(msg.ReadBoolean());
		jaw.SetCharge(msg.ReadBoolean());
		doomMode = msg.ReadBoolean();
		fistingMode = msg.ReadBoolean();
		chargedFist = msg.ReadBoolean();

		msg.ReadPadBits();
	}
	
	/// <summary>
	/// Damages only player-type entities in the buffer and stops at the first null entry, so at
	/// most 16 entities are hit per call.
	/// </summary>
	private void DoEntitiesDamage() {
		for (int i = 0; i < entities.Length; i++)
		{
			Entity e = entities[i];
			if (e == null)
				break;
			if (e.entityTypeID == EntityType.Player)
				(e as EoSEntity).receiveDamage(DamageType.Kinetic,
				                               OMEGA_CONTACT_DAMAGE,
				                               scriptedEntity);
		}
		
	}

	public override void BaseCreature_OnReceiveMessage(NetIncomingMessage msg)
	{
		
		// The first byte selects the event. A SlamDamage event also carries an Int32 that replaces
		// the local OMEGA_SLAM_DAMAGE before it is applied.
		OmegatronNetEvent evtType = (OmegatronNetEvent)msg.ReadByte();
		
		switch(evtType) {
		case OmegatronNetEvent.ScreenShake:
			ScreenShake();
			break;
		case OmegatronNetEvent.SlamDamage:
			OMEGA_SLAM_DAMAGE = msg.ReadInt32();
			DoSlamDamage();
			break;
		}
	}
	
	/// <summary>
	/// The server broadcasts a one-byte event and then shakes its own camera. A receiver runs this
	/// same method, but since it is not the server it only shakes, so the event is never re-sent.
	/// </summary>
	public void ScreenShake() {
		//calls on Server first
		if(gc.net.IsServer) {
			NetOutgoingMessage msg = gc.net.CreateMessage(1);
			msg.Write((byte)OmegatronNetEvent.ScreenShake);
			SendMessage(msg);
		}
		
		gc.system.ShakeCamera(1, 1);
	}
	
	/// <summary>
	/// The server only sends a 5-byte event (1 byte of type plus 4 bytes of Int32 damage).
	/// Non-server peers apply the damage to faction-1 entities whose y is at or below bunkerDepth.
	/// </summary>
	public void DoSlamDamage() {
		if(!gc.net.IsServer) {
			foreach(Entity e in scriptedEntity.EOSWorld.entities) {
				if(e.pos.y > bunkerDepth)
					continue;
				if(e.factionID != 1) 
					continue;
				
				if(e.entityTypeID == EntityType.Player) 
					((e as EoSEntity) as PlayerEntity).receiveDamage(DamageType.Explosive,
					                                          OMEGA_SLAM_DAMAGE,
					                                          scriptedEntity);
				else
					e._receiveDamage(DamageType.Explosive, OMEGA_SLAM_DAMAGE, scriptedEntity);
			}
		}
		else {
			NetOutgoingMessage msg = gc.net.CreateMessage(5);
			msg.Write((byte)OmegatronNetEvent.SlamDamage);
			msg.Write(OMEGA_SLAM_DAMAGE);
			SendMessage(msg);
		}
	}
	
	public override void BaseCreature_Update()
	{
		if(gc.net.IsClient) {
			// A null fsm makes innerExecute update lights and visibility without changing state on
			// the client.
			OmegatronAppearState.innerExecute(null, this);
		}
		
		// Raises music pressure for as long as either eye effect is showing.
		if(eyeSFX.visible || globalEyes.visible)
			EGame.i.music.AddPressure("omegatron", 100);
		
		// globalEyes lives in world space, so it has to follow the body every frame.
		globalEyes.pos = scriptedEntity.pos - scriptedEntity.offset + new Vector2(0f, 0.5f);

		if(!gc.net.IsClient && bootBunker != -1 && bunkerBootDelay.expired()) {
			SetBunkerHatch(bootBunker, false);
			SetBunkerLight(bootBunker, false);
			bootBunker = -1;
		}
		
		jaw.Update();
		leftArm.Update();
		rightArm.Update();

		// Charged-hand sprites follow the synced chargedFist flag, so clients show them too.
		leftArm.ChargeHandOn(chargedFist);
		rightArm.ChargeHandOn(chargedFist);

		if(damageTimer.expired() && fistingMode) {
			if(leftArm.Visible) {
				// A hand hurts only while it is above the bunker line and at least one entity lies
				// within 5 units of it.
				if(leftArm.GetHandPosition().y < bunkerDepth)
				if(scriptedEntity.EOSWorld.getEntitiesInRange(leftArm.GetHandPosition(), 5, scriptedEntity, ref entities) != 0)
					DoEntitiesDamage();
			}
			
			if(rightArm.Visible) {
				if(rightArm.GetHandPosition().y < bunkerDepth)
				if(scriptedEntity.EOSWorld.getEntitiesInRange(rightArm.GetHandPosition(), 5, scriptedEntity, ref entities) != 0)
					DoEntitiesDamage();
			}
			
			damageTimer.reset();
		}

		// With a Health of 10000, for example, the switch happens at 2500 or below. The state
		// checks stop the switch from repeating every frame or leaving the doom fire state.
		if (!gc.net.IsClient && scriptedEntity.health <= CreatureData.Health * 0.25f &&
		    FSM.CurrentState != OmegatronDoomBoomState.i &&
		    FSM.CurrentState != OmegatronDoomFireState.i)
			FSM.ChangeState(OmegatronDoomBoomState.i);
		
		if(doomMode) {
			// Runs once on entering doom mode: it drops the navigator and turns terrain collision
			// on, so OnCollideTerrain can bounce the body in a random direction at 20 units per
			// second.
			if(!initialDoomModeSpeed) {
				initialDoomModeSpeed = true;
				scriptedEntity.useNaviator = false;
				scriptedEntity.ignoreTerrain = false;
				
				scriptedEntity.vel = scriptedEntity.random.Direction() * OMEGA_DOOM_FIRE_MOVE_SPEED;
				scriptedEntity.accel = scriptedEntity.vel;
			}
			
			// Arms and the charged fist are forced off on every doom-mode frame, overriding any
			// synced values.
			leftArm.Visible = false;
			rightArm.Visible = false;
			chargedFist = false;
		}
	}
	
	public override void drawGizmos()
	{
		leftArm.DrawGizmos();
		rightArm.DrawGizmos();
	}
	
	public override void BaseCreature_OnCollideTerrain(TraceResult trace) {
		if(!gc.net.IsClient && doomMode) {
			// Picks a new random heading on each terrain hit and clears accel, so the body keeps
			// bouncing at constant speed.
			scriptedEntity.vel = scriptedEntity.random.Direction() * OMEGA_DOOM_FIRE_MOVE_SPEED;
			scriptedEntity.accel = Vector2.zero;
		}
	}
	
	public override void onKill() {
		Placeable placeable = scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag("pc_omega");
		if(placeable != null)
			placeable.SetPowered(true);
		
		base.onKill();
	}
	
	public void CreateCreature(CreatureData orbData) {
		// With offset (-2,-3) this works out to pos + (2,3) - (1,1) + (0,2), which is pos + (1,4),
		// just below the jaw.
		Vector2 fistPos = scriptedEntity.pos - scriptedEntity.offset - Vector2.one +  new Vector2(0, 2);
		Creature orb = EGame.i.getCreatureFactory().Create(orbData, scriptedEntity.currentWorld, fistPos.x, fistPos.y, false);
	}
	
	/// <summary>
	/// Shared by the appear sequence and the orb fire states; each state sets it on entry, so its
	/// meaning depends on the current state.
	/// </summary>
	public Timer timer = new Timer(0);

	public OmegatronJaw jaw;
	public OmegatronArm leftArm;
	public OmegatronArm rightArm;
	public AnimationEffect globalEyes;
	public AnimationEffect eyeSFX;
	public AnimationEffect darkness;
	public float OMEGA_ROCKET_MOVE_SPEED = 40;
	public int OMEGA_ORB_FIRE_COUNT = 15;
	public float OMEGA_ORB_FIRE_LIFE = 40;
	public float OMEGA_ORB_FIRE_RATE = 0.35f;
	public float OMEGA_ORB_FIRE_SPEED = 10;
	
	public float OMEGA_DOOM_FIRE_LIFE = 10;
	public float OMEGA_DOOM_FIRE_RATE = 0.5f;
	public float OMEGA_DOOM_FIRE_SPEED = 15;
	
	public float OMEGA_DOOM_BOOM_MOVE_SPEED = 15;
	public float OMEGA_DOOM_FIRE_MOVE_SPEED = 20;
	
	public float OMEGA_ROCKET_FIRE_SPEED = 70;
	public float OMEGA_ROCKET_FIRE_DELAY = 1.5f;
	public float OMEGA_ROCKET_AIM_SPEED = 1.5f;
	public Vector2 OMEGA_ROCKET_AIM_TIME = new Vector2(2, 6);
	
	public float OMEGA_SLAM_CHARGE_MOVE_SPEED = 40;
	public float OMEGA_SLAM_CHARGE_DELAY = 3;
	public float OMEGA_SLAM_DROP_SPEED = 50;
	public float OMEGA_SLAM_DROP_PAUSE = 1.25f; 
	public float OMEGA_SLAM_MOVE_SPEED = 30;
	
	public int OMEGA_CONTACT_DAMAGE = 350;
	/// <summary>
	/// Tuning value, but a SlamDamage event message overwrites it on receiving peers.
	/// </summary>
	public int OMEGA_SLAM_DAMAGE = 1300;
	
	public bool attackLeft = false;
	public bool movingUp = false;
	public float aimAngle = 0;
	public float aimFireLength = 0;
	//omegatron orb fire
	public int shots = 0;
	/// <summary>
	/// Bunker that BunkerBoot opens; nothing in this class reassigns it except OnInit, so other
	/// callers must store PickBunker's result here.
	/// </summary>
	public int pickedBunker = 0;

	public bool doomMode = false;

	public bool fistingMode = false;

	public bool chargedFist = false;
	
	Placeable alertScreen;

	public CreatureData orbData;

	AnimationEffect boomEffect;
	
	/// <summary>
	/// Latch so the doom-mode setup in Update runs only once.
	/// </summary>
	bool initialDoomModeSpeed;
	
	private static OnStepEntity abe;
}

public class OmegatronAppearState : FState<BaseCreature> {
	public static OmegatronAppearState i = new OmegatronAppearState();
	
	public void doEnter(FSM<BaseCreature> fsm, Omegatron omega) {
		if(!gc.net.IsClient)
			omega.PlaySound("omega_light_on");
		
	}
	
	public void doExecute(FSM<BaseCreature> fsm, Omegatron omega) {
		innerExecute(fsm, omega);
	}
	
	/// <summary>
	/// Runs a three-step intro, driven by openTileLight, the timer and the darkness and eye flags.
	/// First the lights flicker while the timer runs, then they go dark for 2 seconds. Then the
	/// eyes show for 4 seconds, and finally the lights come on and the arms, jaw and damage are
	/// enabled. In a world that is not an EdgeAlternateWorld nothing happens.
	/// </summary>
	public static void innerExecute(FSM<BaseCreature> fsm, Omegatron omega)
	{
		EdgeAlternateWorld edge = (omega.scriptedEntity.currentWorld as EdgeAlternateWorld);
		

		if(edge != null) {
			
			if(omega.darkness.visible && !omega.globalEyes.visible && edge.openTileLight != 0.0f) {
			
				// Next(1,100) yields 1 to 99, giving 0.01 to 0.99, so the light never reaches 0
				// during flicker and the first branch keeps running until the timer expires.
				if(!omega.timer.expired())
					edge.openTileLight = omega.scriptedEntity.random.Next(1, 100) / 100.0f;
				else {
					if(!gc.net.IsClient)
						omega.PlaySound("omega_light_flicker");
					edge.openTileLight = 0.0f;
					omega.timer.set(2);
				}
			}
			else if(omega.darkness.visible && omega.globalEyes.visible) {
				
				
				if(omega.timer.expired()) {
					//Turn on the lights
					edge.openTileLight = 1.0f;
					
					omega.globalEyes.visible = false;
					omega.eyeSFX.visible = true;
					omega.darkness.visible = false;
					
					omega.leftArm.Visible = true;
					omega.rightArm.Visible = true;
					omega.jaw.Visible = true;
					omega.scriptedEntity.ignoreDamage = false;
					
					// Only the server-side call, which has a real fsm, advances to the orb move
					// state.
					if(fsm != null)
						fsm.ChangeState(OmegatronOrbMoveState.i);
				}
			}
			else if(edge.openTileLight == 0.0f && omega.timer.expired())
			{
				if(!gc.net.IsClient)
					omega.PlaySound("omega_open");
				
				omega.globalEyes.visible = true;
				omega.timer.set(4);
			}
		}
	}
}

/// <summary>
/// Two-segment arm drawn from five sprites attached to the boss entity. States and network updates
/// set reachVector and shoulderVector as targets, and Update eases the current vectors toward them.
/// </summary>
public class OmegatronArm
{
	public Vector2 reachVector = Vector2.zero;
	public Vector2 shoulderVector = Vector2.zero;
	
	private bool leftArm;
	private JointedArm arm;
	
	private AnimationEffect upperArm;
	private AnimationEffect lowerArm;
	private AnimationEffect handClosed;
	private AnimationEffect handOpen;
	public AnimationEffect chargedHand;
	
	private Omegatron omega;
	
	private Vector2 currentShoulderVector = Vector2.zero;
	private Vector2 currentReachVector = Vector2.zero;
	
	private bool open;
	
	public OmegatronArm(Omegatron omega, bool left)
	{
		this.omega = omega;
		leftArm = left;
		
		// Both segments are 7 units long; left flips the joint direction, and the ±x in the
		// vectors below mirrors the two arms.
		arm = new JointedArm(7, 7, left);

		shoulderVector = new Vector2(leftArm ? -3 : 3, 4);
		reachVector = new Vector2(leftArm ? -3 : 3, 12);
		
		upperArm = new AnimationEffect(-omega.scriptedEntity.offset.x, -omega.scriptedEntity.offset.y,
		                               "SpriteEffects/omega_arm", 224, 64, 0.066f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
		omega.scriptedEntity.effects.addEffect(EffectDepth.Last, upperArm);
		
		lowerArm = new AnimationEffect(-omega.scriptedEntity.offset.x, -omega.scriptedEntity.offset.y,
		                               "SpriteEffects/omega_arm", 224, 64, 0.066f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
		omega.scriptedEntity.effects.addEffect(EffectDepth.Last, lowerArm);

		handClosed = new AnimationEffect(-omega.scriptedEntity.offset.x, -omega.scriptedEntity.offset.y,
		                                 "SpriteEffects/omega_hand", 192, 192, 0.066f, new int[] { 0 }, true);
		omega.scriptedEntity.effects.addEffect(EffectDepth.Last, handClosed);
		
		handOpen = new AnimationEffect(-omega.scriptedEntity.offset.x, -omega.scriptedEntity.offset.y,
		                               "SpriteEffects/omega_hand", 192, 192, 0.066f, new int[] { 1 }, true);
		omega.scriptedEntity.effects.addEffect(EffectDepth.Last, handOpen);

		chargedHand = new AnimationEffect(-omega.scriptedEntity.offset.x, -omega.scriptedEntity.offset.y,
		                                  "SpriteEffects/omega_hand2", 160, 160, 0.066f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
		omega.scriptedEntity.effects.addEffect(EffectDepth.Last, chargedHand);
		
		handOpen.visible = false;
		chargedHand.visible = false;
	}
	
	/// <summary>
	/// World position of the hand, taken from the smoothed current vectors rather than the targets.
	/// </summary>
	public Vector2 GetHandPosition() {
		return omega.scriptedEntity.pos - omega.scriptedEntity.offset + currentShoulderVector + currentReachVector;
	}
	
	/// <summary>
	/// Showing the arm restores whichever hand sprite SetHandOpen last chose; the charged hand is
	/// controlled separately.
	/// </summary>
	public bool Visible {
		get { return upperArm.visible; }
		set {
			upperArm.visible = value;
			lowerArm.visible = value;
			if(value) {
				handOpen.visible = open;
				handClosed.visible = !open;
			}
			else {
				handOpen.visible = false;
				handClosed.visible = false;
			}
		}
	}
	
	public void SetHandOpen(bool open) {
		handOpen.visible = open;
		handClosed.visible = !open;
		
		this.open = open;
	}
	
	public void Update()
	{
		// A factor of tick × 4 closes part of the gap each frame; at a tick of 0.016 that is about
		// 6.4 percent of the remaining distance.
		currentReachVector = Vector2.Lerp (currentReachVector, reachVector, gc.system.tick * 4);
		currentShoulderVector = Vector2.Lerp (currentShoulderVector, shoulderVector, gc.system.tick * 4);
		
		arm.Calculate(omega.scriptedEntity.pos - omega.scriptedEntity.offset + shoulderVector,
		              omega.scriptedEntity.pos - omega.scriptedEntity.offset + shoulderVector + currentReachVector);
		              
		// Sprite positions have pos subtracted because the effects are drawn relative to the
		// entity; the arm solver works in world space.
		upperArm.pos = arm.GetBicepPosition() - arm.GetBicepVector() / 2 - omega.scriptedEntity.pos;
		upperArm.angle = arm.GetBicepAngle() * Mathf.Rad2Deg;
		
		lowerArm.pos = arm.GetForearmPosition() - arm.GetForearmVector() / 2 - omega.scriptedEntity.pos;
		lowerArm.angle = arm.GetForearmAngle() * Mathf.Rad2Deg;

		handClosed.pos = arm.GetForearmPosition() + arm.GetForearmVector() / 2 - omega.scriptedEntity.pos;
		handClosed.angle = arm.GetForearmAngle() * Mathf.Rad2Deg;
		
		chargedHand.pos = arm.GetForearmPosition() + arm.GetForearmVector() / 2 - omega.scriptedEntity.pos;
		chargedHand.angle = arm.GetForearmAngle() * Mathf.Rad2Deg;

		handOpen.pos = arm.GetForearmPosition() + arm.GetForearmVector() / 2 - omega.scriptedEntity.pos;
		handOpen.angle = arm.GetForearmAngle() * Mathf.Rad2Deg;
		
		// A hand sprite flips when it sits left of the body. The right arm inverts this below, so
		// the two hands mirror each other.
		handClosed.flipY = omega.scriptedEntity.pos.x > handClosed.pos.x;
		handOpen.flipY = omega.scriptedEntity.pos.x > handOpen.pos.x;
		if(leftArm)
			chargedHand.flipY = omega.scriptedEntity.pos.x > handClosed.pos.x;
		else
			chargedHand.flipY = !(omega.scriptedEntity.pos.x > handClosed.pos.x);
		
		// The left arm keeps the flips computed above.
		if(leftArm)
			return;
		
		handClosed.flipY = !handClosed.flipY;
		handOpen.flipY = !handOpen.flipY;
		
		
	}
	
	public void DrawGizmos()
	{
		arm.OnDrawGizmos();
	}

	public void ChargeHandOn(bool _On) {
		chargedHand.visible = _On;
	}
}

public class OmegatronDoomBoomState : FState<BaseCreature>
{
	public static OmegatronDoomBoomState i = new OmegatronDoomBoomState();

	/// <summary>
	/// Opens the jaw and steers back to spawnPosition at OMEGA_DOOM_BOOM_MOVE_SPEED; on arrival,
	/// doom mode starts and the firing state takes over.
	/// </summary>
	public void doEnter(FSM<BaseCreature> fsm, Omegatron omega)
	{
		omega.jaw.SetOpen(true);
		
		SteeringPath path =  new SteeringPath(1, new System.Collections.Generic.List<Vector2>(
			new Vector2[] { 
				omega.spawnPosition
			}));
		
		SteeringConfiguration conf = new SteeringConfiguration() { currentPath = path, pathPower = omega.OMEGA_DOOM_BOOM_MOVE_SPEED};
		
		omega.scriptedEntity.nav.SetConfiguration(conf);
		omega.scriptedEntity.nav.maxSpeed = omega.OMEGA_DOOM_BOOM_MOVE_SPEED;

	}
	
	public void OnSteeringEvent(FSM<BaseCreature> fsm, Omegatron omega, SteeringEvent evt) {
		if(evt == SteeringEvent.Arrived) {
			omega.doomMode = true;
			fsm.ChangeState(OmegatronDoomFireState.i);
		}
	}

}

public class OmegatronDoomFireState : FState<BaseCreature>
{
	public static OmegatronDoomFireState i = new OmegatronDoomFireState();
	
	public void doEnter(FSM<BaseCreature> fsm, Omegatron omega)
	{
		omega.jaw.SetCharge(true);
		omega.timer.set(omega.OMEGA_ORB_FIRE_RATE);
		omega.orbData = EGame.i.getDatabase().getTangible<CreatureData>("OmegaOrbDoom");
	}
	
	/// <summary>
	/// Fires one OmegaOrbDoom creature every OMEGA_ORB_FIRE_RATE seconds, with no shot limit and no
	/// exit.
	/// </summary>
	public void doExecute(FSM<BaseCreature> fsm, Omegatron omega)
	{
		if(!omega.timer.expired())
			return;
		
		omega.timer.set(omega.OMEGA_ORB_FIRE_RATE);
		
		if(!gc.net.IsClient)
			omega.PlaySound("omega_orb_fire");
		
		omega.CreateCreature(omega.orbData);
		
	}

}

/// <summary>
/// Jaw sprite that slides between two heights over 0.75 seconds, plus a charge glow whose requested
/// state is remembered while the jaw is hidden.
/// </summary>
public class OmegatronJaw
{
	private AnimationEffect effect;
	private AnimationEffect charge;
	
	private bool currentOpen;
	private bool changeOpen;
	
	private bool chargeOn;
	
	private Omegatron omega;
	
	private Timer updateTimer = new Timer(0.75);
	
	public OmegatronJaw(Omegatron omega)
	{
		this.omega = omega;
		
		effect = new AnimationEffect(-omega.scriptedEntity.offset.x, -omega.scriptedEntity.offset.y + 2.25f,
		                             "SpriteEffects/omega_jaw", 128, 160, 1.0f / 10.0f, new int[] { 0 }, true);
		omega.scriptedEntity.effects.addEffect(EffectDepth.First, effect);

		charge = new AnimationEffect(-omega.scriptedEntity.offset.x, -omega.scriptedEntity.offset.y + 3.25f,
		                             "SpriteEffects/omega_charge", 128, 128, 1.0f / 10.0f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, true);
		omega.scriptedEntity.effects.addEffect(EffectDepth.Last, charge);

		charge.visible = false;
	}
	
	public bool Open
	{
		// Reports true as soon as opening is requested, before the slide finishes, so the network
		// sync carries the request.
		get {
			if(changeOpen)
				return true;
			
			return currentOpen;
		}
	}
	
	public bool Charging {
		get {
			return charge.visible;
		}
	}
	
	public bool Visible {
		get {
			return effect.visible;
		}
		// Re-applies the remembered charge state, because SetCharge only records it while the jaw
		// is hidden.
		set {
			effect.visible = value;
			charge.visible = chargeOn;
		}
	}
	
	public void SetCharge(bool charge) {
		if(charge == chargeOn)
			return;
		
		chargeOn = charge;
		
		if(!effect.visible)
			return;
		
		this.charge.visible = charge;
	}
	
	public void SetOpen(bool open)
	{
		// Repeated requests for the same state return early, so the slide timer is not restarted.
		if(open == changeOpen)
			return;
		
		updateTimer.reset();
		changeOpen = open;
	}
	
	public void Update()
	{
		if(changeOpen != currentOpen) {
			if(updateTimer.expired()) {
				currentOpen = changeOpen;
			}
			else {
				// t runs forward while opening and backward while closing. It maps to a y offset
				// between 2.25 and 3.25, so t = 0.5 gives 2.75.
				float t = changeOpen ? updateTimer.ratio() : 1.0f - updateTimer.ratio();
				
				float start = 2.25f;
				float end = start + 1;
				
				float f = FastMath.lerpFloat(start, end, t);
				
				effect.pos.y = -omega.scriptedEntity.offset.y + f;
			}
		}
	}
}

public class OmegatronOrbFireState : FState<BaseCreature>
{
	public static OmegatronOrbFireState i = new OmegatronOrbFireState();

	
	/// <summary>
	/// Resets shots and loads the orb data that CreateCreature spawns.
	/// </summary>
	public void doEnter(FSM<BaseCreature> fsm, Omegatron omega)
	{
		omega.jaw.SetCharge(true);
		omega.jaw.SetOpen(true);
		omega.timer.set(omega.OMEGA_ORB_FIRE_RATE);
		omega.orbData = EGame.i.getDatabase().getTangible<CreatureData>("omegaOrb");
		omega.shots = 0;
	}
	
	public void doExecute(FSM<BaseCreature> fsm, Omegatron omega)
	{
		if(!omega.timer.expired())
			return;
		
		if(!gc.net.IsClient)
			omega.PlaySound("omega_orb_fire");
		
		omega.CreateCreature(omega.orbData);

		omega.timer.set(omega.OMEGA_ORB_FIRE_RATE);
		omega.shots++;
		
		// shots is incremented after each orb, so the state fires 16 orbs, reaching shots = 16,
		// before moving on to the rocket move state.
		if(omega.shots > omega.OMEGA_ORB_FIRE_COUNT)
		{
			omega.jaw.SetOpen(false);
			fsm.ChangeState(OmegatronRocketMoveState.i);
		}
	}
	
	/// <summary>
	/// Leaving the state for any reason clears the charge glow and closes the jaw.
	/// </summary>
	public void doExit(FSM<BaseCreature> fsm, Omegatron omega) {
		omega.jaw.SetCharge(false);
		omega.jaw.SetOpen(false);
	}
}

public class OmegatronOrbMoveState : FState<BaseCreature>
{
	public static OmegatronOrbMoveState i = new OmegatronOrbMoveState();

	/// <summary>
	/// Steers back to spawnPosition with pathPower 5 while both arms reach downward. On arrival,
	/// velocity is zeroed so the boss fires from a standstill.
	/// </summary>
	public void doEnter(FSM<BaseCreature> fsm, Omegatron omega)
	{
		SteeringPath path =  new SteeringPath(1, new System.Collections.Generic.List<Vector2>(
			new Vector2[] { 
				omega.spawnPosition
			}));
		
		SteeringConfiguration conf = new SteeringConfiguration() { currentPath = path, pathPower = 5 };
		
		omega.scriptedEntity.nav.SetConfiguration(conf);
		
		omega.leftArm.reachVector = new Vector2(-3, -10);
		omega.rightArm.reachVector = new Vector2(3, -10);

	}

	public void OnSteeringEvent(FSM<BaseCreature> fsm, Omegatron omega, SteeringEvent evt) {
		if(evt == SteeringEvent.Arrived) {
			omega.scriptedEntity.nav.velocity = Vector2.zero;
			fsm.ChangeState(OmegatronOrbFireState.i);
		}
	}

}
