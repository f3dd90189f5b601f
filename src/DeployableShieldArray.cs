/*
 * A deployable that restores shields for players near it. While it idles, each expiry of the
 * one-unit check timer gives every player among nearEntities a random shield heal. A looping sound
 * follows the entity while it idles and stops when undeploying begins. Lifetime and health end it
 * through "deploy_post", and it is killed after that animation's final frame.
 */
using UnityEngine;

[FactoryAttribute("Deployables", "DeployableShieldArray")]
public class DeployableShieldArray : ScriptedEntityBehaviour
{

    private float machineGunEffect;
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
    private float projectileSpeed = 20f;
    private Vector2 muzzlePoint = Vector2.zero;
    private System.Random random = new System.Random();
    private SoundInstance shieldArrayLoop = null;

    #region Base

    public override void init()
    {
        this.myDeployable = (Deployable)scriptedEntity;
        this.data = (DeployableData)myDeployable.data;
        data.customData.getFloat("fireTime", out fireTime, 0.5f);
        myDeployable.health = data.health;
        this.myLifeTime.set(data.lifeTime);

        myDeployable.nearEntityRange = data.nearEntityRange;
        scriptedEntity.factionID = 1;
        scriptedEntity.mask = CollisionType.A;
        scriptedEntity.collides = Collides.Never;
        scriptedEntity.checkAgaints = CollisionType.Both;

        base.init();
    }

    public override void update()
    {
        if (!unDeploy) {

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

            // The loop sound starts only once, while the entity idles and is not undeploying, and
            // only if the data names a sound.
            if (shieldArrayLoop == null && !unDeploy && data.loopSound != string.Empty && myDeployable.currentAnim == myDeployable.anims["deploy_idle"]) {
                SoundData sound = EGame.i.getDatabase().getTangible<SoundData>(data.loopSound);
                shieldArrayLoop = gc.system.sound.Play(sound, myDeployable.pos);
                shieldArrayLoop.loop = true;
            }

            if (shieldArrayLoop != null) {
                shieldArrayLoop.Position = myDeployable.pos;
                // This runs in the same update that sets unDeploy, so the loop stops in the frame
                // the exit begins and never plays through the exit animation.
                if (unDeploy) {
                    shieldArrayLoop.Stop();
                    shieldArrayLoop = null;
                }
            }


            if (myDeployable.currentAnim == myDeployable.anims["deploy_idle"]) {
                if (enemyCheck.expired()) {
                    enemyCheck.set(checkTime);

                    // nearEntities is read up to its first null entry; anything after a null is
                    // ignored.
                    for (int i = 0; i < myDeployable.nearEntities.Length; i++) {
                        if (myDeployable.nearEntities[i] == null) {
                            break;
                        }
                        else {
                            // Only players are healed. Random.Next excludes maxDamage, so each
                            // heal ranges from minDamage up to maxDamage minus one.
                            if (myDeployable.nearEntities[i].entityTypeID == EntityType.Player) {
                                ((PlayerEntity)myDeployable.nearEntities[i]).ShieldHeal(random.Next(data.minDamage, data.maxDamage));
                            }
                        }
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
}
