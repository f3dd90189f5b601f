/*
 * Sets up a gravity-free flying creature that moves through its navigator and starts in the wander
 * state unless this peer is a client. The attack state drives it and calls Fire on a timer. Fire
 * shoots a projectile at the most hated target with some random sideways spread.
 */
using UnityEngine;

[Factory("Creatures", "ANCDrone")]
public class ANCDrone : BaseCreature {

    public Timer fireTimer = new Timer(1);
	public Timer MovementShake = new Timer(1.5f);
    public Timer moveLoopDelay = new Timer(1);
    private ProjectileData projectileData;

    public ANCDrone() {
	
    }
    
    public override void BaseCreature_OnInit ()
    {
        scriptedEntity.useNaviator = true;
        targetFactionID = 1;
		// The projectile definition is fetched once here and reused by every Fire call.
		projectileData = EGame.i.getDatabase().getTangible<ProjectileData>(Strings.Tangible.proj_alpha_spitter);
        
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.bounciness = 1.2f;
        scriptedEntity.minBouceVelocity = 0.1f;
        scriptedEntity.ignoreGravity = true;
        
        scriptedEntity.nav.mass = 5;
        scriptedEntity.nav.maxSpeed = 2;

		// The state machine gets its first state only when this peer is not a client.
		if(!gc.net.IsClient)
        	FSM.ChangeState(ANCDroneWander.i);
    }
    
    public override void BaseCreature_Update ()
    {
        // Once the loop delay timer has run out, it is reset and paused, so it stays stopped until
        // something resumes it.
        if(moveLoopDelay.expired()) {
            moveLoopDelay.reset();
            moveLoopDelay.pause();
        }
    }
    
    public void Fire() {
        // Normalized direction
		Vector2 dir = mostHated.GetPosition() - scriptedEntity.GetPosition();
		// The jitter is added before normalizing. With a target 10 units straight above, an x
		// offset of ±2 tilts the shot by about ±11 degrees. The further away the target, the
		// smaller this angle gets.
		dir.x += BaseCreature.rand.Range(-2f, 2f);

        dir = dir.normalized;
        ProjectileConfig projConfig = new ProjectileConfig() {
            position = scriptedEntity.pos + scriptedEntity.size / 2,
            muzzleForward = dir,
            fireSpeed = 25,
            maxLifeTime = 2.5f,
            brightness = 0.78f,
            lightRadius = 3
        };
        
        FireProjectile(projectileData, projConfig);
    }
}
