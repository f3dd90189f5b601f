/*
 * A floating orb that follows its deployer and drifts around random points near them. On the first
 * collision check against a faction 2 creature it deals a random amount of kinetic damage and
 * destroys itself. Lifetime and health end it through the "deploy_post" animation, as in the other
 * deployables. Movement runs only when not a client.
 */
using UnityEngine;

[FactoryAttribute("Deployables", "DeployableOrbSwarm")]
public class DeployableOrbSwarm : ScriptedEntityBehaviour
{
    private DeployableData data;
    private Deployable myDeployable;
    private bool unDeploy = false;
    private Timer myLifeTime = new Timer(0);
    private float lifeTime = 60.0f;
    private float projectileSpeed = 20f;
    private Vector2 currentDestination = Vector2.zero;
    private float nearEntityRange;
    private System.Random random;
    #region Base
    public override void init()
    {
        this.myDeployable = (Deployable)scriptedEntity;
        this.data = (DeployableData)myDeployable.data;
        // The seed comes from the data's unique id times the entity id, so each orb gets its own
        // sequence, and that sequence can be reproduced from the same ids.
        random = new System.Random((int)this.data.uniqueID * myDeployable.id);
        myDeployable.health = data.health;
        this.myLifeTime.set(data.lifeTime);

        myDeployable.nearEntityRange = data.nearEntityRange;
        myDeployable.factionID = 1;
        myDeployable.mask = CollisionType.A;
        myDeployable.collides = Collides.Never;
        myDeployable.checkAgaints = CollisionType.Both;
        myDeployable.ignoreGravity = true;
        myDeployable.ignoreTerrain = true;

        base.init();
        this.myDeployable.SetAnimation("deploy_idle");
        
    }

    public override void update()
    {
        if (!unDeploy) {

            if (myLifeTime.expired() || myDeployable.health == 0) {

                myDeployable.SetAnimation("deploy_post");

                if (myDeployable.currentAnim != null) {
                    myDeployable.currentAnim.rewind();
                }

                unDeploy = true;
            }

            if (myDeployable.currentAnim == myDeployable.anims["deploy_idle"]) {
                if (gc.net.IsClient == false) {
                    // The target is an offset from the deployer's current position. Once the orb
                    // is within 0.4 of it, a new offset 2.5 times random.Direction() is picked.
                    Vector2 point = myDeployable.deployer.pos + currentDestination;
                    if(Vector2.Distance(point,myDeployable.pos) < 0.4f) {
                        currentDestination = 2.5f * random.Direction();
                    }
                    // Adds the deployer's movement since its last position, so the orb keeps pace
                    // before easing toward the target.
                    myDeployable.pos += (myDeployable.deployer.pos - myDeployable.deployer.last);
                    // Moves the fraction gc.system.tick of the remaining distance each update,
                    // which slows it down as it nears the target.
                    myDeployable.pos = Vector2.Lerp(myDeployable.pos, point, gc.system.tick);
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

    public override void check(Entity other)
    {
        base.check(other);

        if (other.entityTypeID == EntityType.Creature && other.factionID == 2) {

            Creature humanoid = (Creature)other;

            // System.Random.Next excludes its upper bound, so the damage ranges from minDamage up
            // to maxDamage minus one.
            humanoid.receiveDamage(DamageType.Kinetic, random.Next(data.minDamage, data.maxDamage), myDeployable, DamageInfo.None, true);

            myDeployable.kill();
        }

    }

}
