/*
 * An automated turret. While idle it searches its near entities once per check interval for a
 * creature in line of sight. A target found switches it to the "deploy_fire" animation, and each
 * expiry of fireRate in that animation fires a leading shot. Clients only run the firing step and
 * return early. The host also handles target loss, lifetime, health and removal after the final
 * "deploy_post" frame. Projectile, fire rate, muzzle offset, spread and sound come from the data's
 * custom values.
 */
using UnityEngine;

[FactoryAttribute("Deployables", "DeployableTurret")]
public class DeployableTurret : ScriptedEntityBehaviour
{
    private DeployableData data;
    private Deployable myDeployable;
    private bool unDeploy = false;
    private Entity myTarget = null;
    private Timer fireRate = new Timer(0);
    private Timer enemyCheck = new Timer(0);
    private Timer myLifeTime = new Timer(0);
    private float fireTime = 0.5f;
    private float checkTime = 1.0f;
    private float lifeTime = 60.0f;
    private float nearEntityRange = 15f;
    private string guidProjectile = "Gun64793432";
    private float projectileSpeed = 20f;
    private Vector2 muzzlePoint = Vector2.zero;
    private System.Random random = new System.Random();
    private float machineGunEffect;
    private SoundData turretShot;

    #region Base

    public override void init()
    {
        this.myDeployable = (Deployable)scriptedEntity;
        this.data = (DeployableData)myDeployable.data;
        // Each custom value falls back to its field default when missing: the built-in projectile
        // id, 0.5 for the fire time, and zero for muzzle offset and spread.
        data.customData.getString("guidProjectile",out guidProjectile, guidProjectile);
        data.customData.getFloat("fireTime",out fireTime, 0.5f);
        myDeployable.health = data.health;
        this.myLifeTime.set(data.lifeTime);

        myDeployable.nearEntityRange = data.nearEntityRange;
		
		float resultC = 0;
		float resultD = 0;
        data.customData.getFloat("muzzlePointX", out resultC, 0.0f);
        data.customData.getFloat("muzzlePointY", out resultD, 0.0f);
        muzzlePoint = new Vector2(resultC,resultD);

        data.customData.getFloat("machineGunEffect",out machineGunEffect, 0.0f);
		
        scriptedEntity.factionID = 1;
        scriptedEntity.mask = CollisionType.A;
        scriptedEntity.collides = Collides.Never;
        scriptedEntity.checkAgaints = CollisionType.Both;

        base.init();

        string soundName = data.GetCustomString("SoundData");
        if (soundName != string.Empty) {
            turretShot = EGame.i.getDatabase().getTangible<SoundData>(soundName);
        }
    }

    public override void update()
    {

        // Clients mirror firing from the animation state, picking their own target and timing, but
        // skip lifetime, removal and base.update entirely.
        if (gc.net.IsClient) {
            if (myDeployable.currentAnim == myDeployable.anims["deploy_fire"]) {
                if (fireRate.expired()) {
                    FindTarget();
                    if (myTarget != null) {
                        ProjectileFire();
                        fireRate.set(fireTime);
                    }
                }
            }
            return;
        }


        if (!unDeploy) {
            // A killed target drops the turret back to idle, and the idle branch below then
            // searches again.
            if (myTarget != null && myTarget._killed) {
                myDeployable.SetAnimation("deploy_idle");
                myTarget = null;
            }

            if (myLifeTime.expired() || myDeployable.health == 0) {

                myDeployable.SetAnimation("deploy_post");

                if (myDeployable.currentAnim != null) {
                    myDeployable.currentAnim.rewind();
                }

                unDeploy = true;
            }

            if (myDeployable.currentAnim == myDeployable.anims["deploy_idle"]) {
                // The scan runs only while there is no target; FindTarget itself starts the fire
                // animation when it finds one.
                if (enemyCheck.expired() && myTarget == null) {
                    enemyCheck.set(checkTime);
                    FindTarget();
                }
            }

            // Targets are checked again before each shot, so a target that leaves range or sight
            // is dropped here and no shot is fired.
            if (myDeployable.currentAnim == myDeployable.anims["deploy_fire"]) {
                if (fireRate.expired()) {
                    FindTarget();
                    if (myTarget != null) {
                        ProjectileFire();
                        fireRate.set(fireTime);
                    }
                }
            }

        }


        if (myDeployable.currentAnim == myDeployable.anims["deploy_post"]) {
            if (myDeployable.currentAnim.frame == myDeployable.currentAnim.sequence.Length - 1) {
                RemoveDeployable();
            }
        }

        base.update();
    }
    #endregion

    public void RemoveDeployable()
    {
        Deployable deployable = (Deployable)scriptedEntity;
        deployable.kill();
    }

    public void ProjectileFire()
    {
        // A blocked muzzle ray drops the target without firing; the next FindTarget call picks a
        // fresh one.
        if (!GetLineOfSight(scriptedEntity.pos + muzzlePoint, myTarget.pos)) {
            myTarget = null;
            return;
        }

        float distance = Vector2.Distance(scriptedEntity.pos, myTarget.pos);
        // Leads the target by where it will be when the shot arrives. At distance 10 with speed 20
        // the time is 0.5, so a target moving (4,0) is aimed 2 units ahead.
        float timeToTarget = distance / projectileSpeed;

        Vector2 guidedShot = myTarget.pos + (myTarget.vel * timeToTarget);

        Vector2 forward;
        Vector2 startPosition;
        Vector2 randomshot;

        forward = (guidedShot - scriptedEntity.pos).normalized;

        startPosition = scriptedEntity.pos + muzzlePoint;

        // Spread shifts only the start point, not the direction. It adds 1 minus each forward
        // component, wrapped into -1..1, so aiming straight right, (1,0), gives x 0 and y 1.
        if (machineGunEffect > 0.0f) {

                randomshot = new Vector2(1.0f - forward.x, 1.0f - forward.y);

                if (randomshot.x > 1.0f) {
                    randomshot.x -= 2.0f;
                }

                if (randomshot.y > 1.0f) {
                    randomshot.y -= 2.0f;
                }

                // Clamping caps the jitter at machineGunEffect: with 0.25, the start point above
                // moves by up to 0.25 in y and not at all in x.
                randomshot.x = Mathf.Clamp(randomshot.x, -machineGunEffect, machineGunEffect);
                randomshot.y = Mathf.Clamp(randomshot.y, -machineGunEffect, machineGunEffect);

                startPosition.x = random.Range(startPosition.x - randomshot.x, startPosition.x + randomshot.x);
                startPosition.y = random.Range(startPosition.y - randomshot.y, startPosition.y + randomshot.y);
        }

        ProjectileConfig projectileConfig = new ProjectileConfig() {
            position = startPosition,
            muzzleForward = forward * projectileSpeed,
            fireSpeed = 40.0f, // how fast it explodes away from muzzle
            maxLifeTime = 3.0f, // how long it lives for in seconds
            brightness = 1.0f, // how bright the light is  
            lightRadius = 3.0f, // how big the light radius is
            damageRange = 2  // the max range for the damage engine for tiles
        };

        projectileConfig.maxLifeTime = 3.0f; // how long it lives for in seconds

        ProjectileData projectileData = EGame.i.getDatabase().getTangible<ProjectileData>(guidProjectile);
        // Sets the collision masks on the ProjectileData returned from the database before firing
        // with it.
        projectileData.checkAgianst = CollisionType.Both;
        projectileData.mask = CollisionType.Both;

        ((Deployable)scriptedEntity).FireProjectile(projectileData, projectileConfig);
        if (turretShot != null) {
            gc.system.sound.Play(turretShot, myDeployable.pos);
        }
    }

    public void FindTarget()
    {
        // Drops a target farther than the field nearEntityRange of 15. That value is separate from
        // the data-driven range given to the deployable, which fills nearEntities.
        if (myTarget != null && Vector2.Distance(scriptedEntity.pos, myTarget.pos) > nearEntityRange) {
            myTarget = null;
        }

        // A new target is the first creature in nearEntities that is in line of sight from the
        // muzzle, and faction is not checked. It is also set as mostHated.
        if (myTarget == null || myTarget._killed || myTarget.health == 0) {
            Deployable deployable = (Deployable)scriptedEntity;
            for (int i = 0; i < deployable.nearEntities.Length; i++) {
                if (deployable.nearEntities[i] == null) {
                    break;
                }
                else if (deployable.nearEntities[i].entityTypeID == EntityType.Creature && GetLineOfSight(scriptedEntity.pos + muzzlePoint, deployable.nearEntities[i].pos)) {
                        myTarget = deployable.nearEntities[i];
                        deployable.mostHated = myTarget;

                        enemyCheck.set(checkTime);
                        deployable.SetAnimation("deploy_fire");
                        return;
                }
            }
        }
        // The check timer restarts whether or not a target was found.
        enemyCheck.set(checkTime);
    }

    public bool GetLineOfSight(Vector2 start, Vector2 end)
    {

        Vector2 v;
        float dist;

        Point p;

        v = end - start;

        dist = 0;

        // Casts from start along the full vector to end; any collision counts as blocked. The hit
        // distance and point are not used.
        if (scriptedEntity.EOSWorld.collisionMap.raycastCollision(start.x, start.y, v.x, v.y, out dist, out p, CollisionType.None)) {
            return false;
        }

        return true;
    }
}
