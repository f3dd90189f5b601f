/*
 * Attaches a dynamic point light to a holopet and runs one of three activation abilities, chosen
 * by the pet's "behavior" custom integer. The light is created lazily on the first update that
 * finds the pet in a world. It is tinted once from the "eyeColor" hex string and then follows the
 * pet. Behavior 1 fires a ring of frozen-frame energy blasts, behavior 2 makes nearby creatures
 * hate the owner and starts the light flashing, and behavior 3 throws a fan of falling flames. The
 * flames stop and linger when they land, through OnProjectileEvent3.
 */
using UnityEngine;

[Factory("Holopets", "LightSource")]
public class HolopetLightSource : ScriptedEntityBehaviour {
	private float DeltaFrame;
	private Holopet pet;
	private int activateBehavior;
	private DynamicLight lightSource;
	/// <summary>
	/// Animation frame given to the next behavior-1 projectile. It keeps counting across
	/// activations and wraps through 0..14.
	/// </summary>
	private int nextFrame;

	private Vector2 beamDirection = Vector2.zero;
	private Vector2 beamDirectionR = Vector2.right;
	private Vector2 beamDirectionL = Vector2.right*-1;

	/// <summary>
	/// Behavior 2 resets this timer, and the light flashes until it expires.
	/// </summary>
	private Timer flashTimer = new Timer(5);
	private Color lightColor = Color.white;

	public override void init() {
		DeltaFrame = new System.Random().Range(15.0f, 20.0f);
		pet = (Holopet)scriptedEntity;
	}


	public override void update() {

		// Nothing happens while the pet is outside a world, so the light is only built once there
		// is a lighting system to create it in.
		if(pet.EOSWorld != null){
			if(lightSource == null){
				lightSource = pet.EOSWorld.nLighting.CreatePointLight(pet.pos, 5, 1);

				// The color is read only when the light is created, so a later change to
				// "eyeColor" is not picked up by an existing light.
				string colorString = string.Empty;
				pet.holopetData.customData.getString("eyeColor", out colorString, string.Empty);

				// Expects six hex digits in RRGGBB order, for example "FF8000" gives r=255, g=128,
				// b=0. An empty string keeps white.
				if(colorString != string.Empty){
					byte r = byte.Parse(colorString.Substring(0,2), System.Globalization.NumberStyles.HexNumber);
					byte g = byte.Parse(colorString.Substring(2,2), System.Globalization.NumberStyles.HexNumber);
					byte b = byte.Parse(colorString.Substring(4,2), System.Globalization.NumberStyles.HexNumber);
					lightColor = new Color32(r, g, b, 255);
				}

				lightSource.color = lightColor;
			}else{
				lightSource.Position = pet.pos;
				// While flashing, PingPong sweeps brightness 0→1→0 with game time, for example
				// time 1.5 gives 0.5. Otherwise brightness holds at 1.
				if(!flashTimer.expired()){
					lightSource.brightness = Mathf.PingPong((float)gc.system.Time, 1);
				}else{
					lightSource.brightness = 1;
				}
			}
		}

		base.update ();
	}

	public override void onKill() {
		if(lightSource != null){
			// Clearing the field means a later update would build a new light instead of touching
			// the removed one.
			lightSource.Remove();
		}
		lightSource = null;
		base.onKill ();
	}

	public override void OnActivated(PlayerEntity activator) {
		activateBehavior = pet.holopetData.GetCustomInt("behavior");

		ScriptedEntitySettings sesettings = new ScriptedEntitySettings();

		switch(activateBehavior){
			case 1:
				// Starts pointing straight up. The field of the same name is not used here.
				Vector2 beamDirection = new Vector2(0, 1);

				ProjectileData projectileData = EGame.i.getDatabase().getTangible<ProjectileData>("energyBlast_holopet_projectile");
				
				nProjectileConfiguration nPc = new nProjectileConfiguration();
				
				nPc.spriteSheet = projectileData.sprite;
				nPc.animFrames = projectileData.animFrames;
				nPc.size = projectileData.colliderSize;
				nPc.knockBackStrength = 0;
				nPc.impactSprite = projectileData.impactFX;
				nPc.impactFrameCount = projectileData.impactFrames;
				nPc.impactFps = 0.05f;
				nPc.impactSound = projectileData.impactSound;
				nPc.impactSpritePixelSize = projectileData.baseImpactSize;
				
				nPc.inhertOwnerVelocity = projectileData.inheritOwnerVelocity;
				
				nPc.lightBrightness = 1;
				nPc.lightRadius = 5;

				// Each pass rotates by 40 degrees before firing, so the 9 shots cover 360 degrees.
				// The first goes 40 degrees off vertical and the last goes straight up, each at
				// speed 5.
				for(int i = 0; i < 9; i++){
					beamDirection = Quaternion.Euler(0, 0, 40) * beamDirection;
					nProjectile np = nProjectile.CreateProjectile(pet.pos, beamDirection*5, 4, scriptedEntity, nPc, scriptedEntity.EOSWorld);

					np.factionID = pet.owner.factionID;
					np.size = Vector2.zero;
					np.ignoreTerrain = true;

					// Each blast shows one paused frame, so a ring shows consecutive sprite
					// frames. For example, nextFrame 14 is used and then wraps to 0.
					np.currentAnim.gotoFrame(nextFrame++);
					np.currentAnim.timer.pause();
					if(nextFrame > 14){
						nextFrame = 0;
					}
				}
				break;
			case 2:
				flashTimer.reset();
				// At most 25 entities within 30 units are gathered, and the loop stops at the
				// first empty slot.
				Entity[] entities = new Entity[25];
				pet.currentWorld.getEntitiesInRange(pet.pos, 30, null, ref entities);

				for (int i = 0; i < entities.Length; i++) {
					if(entities[i] == null){
						break;
					}
					if (entities[i].entityTypeID != EntityType.Creature) {
						continue;
					}
					Creature creature = (Creature)entities[i];
					if (creature == null) {
						continue;
					}
					if (creature.script == null) {
						continue;
					}
					// Docile creatures are skipped. Every other scripted creature gains 10 hate
					// toward the pet's owner.
					if(((CreatureData)creature.data).docile){
						continue;
					}

					((BaseCreature)creature.script).AddHate(pet.owner, 10);
				}
				break;
			case 3:
				// Starts pointing down. Five 36-degree steps sweep a half circle that ends
				// pointing straight up.
				Vector2 flameDirection = new Vector2(0, -1);
				
				ProjectileData flameData = EGame.i.getDatabase().getTangible<ProjectileData>("inferno_holopet_projectile");
				
				nProjectileConfiguration flameConfig = new nProjectileConfiguration();
				
				flameConfig.spriteSheet = flameData.sprite;
				flameConfig.animFrames = flameData.animFrames;
				flameConfig.size = flameData.colliderSize;
				flameConfig.knockBackStrength = 0;
				flameConfig.impactSprite = flameData.impactFX;
				flameConfig.impactFrameCount = flameData.impactFrames;
				flameConfig.impactFps = 0.05f;
				flameConfig.impactSound = flameData.impactSound;
				flameConfig.impactSpritePixelSize = flameData.baseImpactSize;
				flameConfig.inhertOwnerVelocity = flameData.inheritOwnerVelocity;
				flameConfig.lightBrightness = 1;
				flameConfig.lightRadius = 5;
				flameConfig.destoryOnTerrainCollide = false;

				for(int i = 0; i< 5; i++){
					// Rotating down by +36 degrees moves toward +x, so an unflipped pet fans
					// flames to its right and a flipped pet fans them to its left.
					if(scriptedEntity.currentAnim.flipX){
						flameDirection = Quaternion.Euler(0, 0, -36) * flameDirection;
					}else{
						flameDirection = Quaternion.Euler(0, 0, 36) * flameDirection;
					}

					// Flames are subject to gravity and terrain, and they are not destroyed on
					// terrain contact, so they fall and then hit the event below.
					nProjectile np = nProjectile.CreateProjectile(pet.pos, flameDirection* 25, 5, scriptedEntity, flameConfig, scriptedEntity.EOSWorld);
					
					np.factionID = pet.owner.factionID;
					np.size = Vector2.zero;
					np.ignoreTerrain = false;
					np.ignoreGravity = false;
					np.gravityFactor = 1;
					np.onProjectileEvent += OnProjectileEvent3;
				}
				break;
		}
	}

	/// <summary>
	/// On terrain contact the flame freezes in place and loses gravity. It lives on for 30 more
	/// units of its expiry timer, its size is zeroed, and a fire sound plays where it landed. Other
	/// events change nothing.
	/// </summary>
	public bool OnProjectileEvent3(nProjectile projectile, ProjectileEvent evt){
		switch(evt){
		case ProjectileEvent.collideTerrain:
			projectile.accel = Vector2.zero;
			projectile.vel = Vector2.zero;
			projectile.gravityFactor = 0;
			projectile.expireLifeTimer.set(30);
			projectile.size = Vector2.zero;
			SoundData sd = EGame.i.getDatabase().getTangible<SoundData>("big_ass_fire_holopet_sound");
			gc.system.sound.Play(sd, projectile.pos);
			break;
		}

		return true;
	}
}
