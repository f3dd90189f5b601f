/*
 * A deployable that opens a portal and releases creatures in turn. The first update plays a
 * portal-in effect. Every expiry of the spawn timer on the host creates the next of four "Penguin"
 * creatures, and a portal-out effect plays once undeploying begins. When the lifetime ends or
 * health reaches zero, "deploy_post" plays and the entity is killed after that animation's last
 * frame.
 */
using UnityEngine;

[FactoryAttribute("Deployables", "DeployableLovebird")]
public class DeployableLovebird : ScriptedEntityBehaviour
{
    private DeployableData data;
    private Deployable myDeployable;
    private bool unDeploy = false;
    private bool playedIn = false;
    private bool playedOut = false;
    public Timer myLifeTime = new Timer(0);
    private float lifeTime = 60.0f;
    private Timer spawnTimer = new Timer(1.5);
    private int whichPenguin = 1;
    #region Base

    public override void init()
    {
        this.myDeployable = (Deployable)scriptedEntity;
        this.data = (DeployableData)myDeployable.data;
        myDeployable.health = data.health;
        this.myLifeTime.set(data.lifeTime);

        myDeployable.nearEntityRange = 0.0f;
        scriptedEntity.factionID = 1;
        scriptedEntity.mask = CollisionType.None;
        scriptedEntity.collides = Collides.Never;
        scriptedEntity.checkAgaints = CollisionType.None;

        base.init();
    }

    public override void update()
    {

        // The flag makes the entry effect play only on the first update, offset half a unit right
        // and one unit up from the deployable.
        if (!playedIn) {
            playedIn = true;
            AnimationEffect portalInEffect = new AnimationEffect(myDeployable.pos.x + 0.5f, myDeployable.pos.y - 1.0f,
                "SprPortalIn", 160, 160, 0.08f, 
                new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8}, false);
            myDeployable.EOSWorld.spriteEffects.addEffect(EffectDepth.Last, portalInEffect);
        }
        if (unDeploy == true && playedOut == false) {
            playedOut = true;
            AnimationEffect portalOutEffect = new AnimationEffect(myDeployable.pos.x + 0.5f, myDeployable.pos.y, "SprPortal",
                160, 160, 0.08f,
                new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, false);
            myDeployable.EOSWorld.spriteEffects.addEffect(EffectDepth.Last, portalOutEffect);
        }
        // Spawning is not gated by unDeploy, so creatures keep coming while the exit animation
        // plays.
        if (spawnTimer.expired() && gc.net.IsClient == false) {
            spawnTimer.reset();
            CreatureData creatureData = EGame.i.getDatabase().getTangible<CreatureData>("Penguin" + whichPenguin);
            ((EGame)EGame.i).getCreatureFactory().Create(creatureData, myDeployable.currentWorld, myDeployable.pos.x, myDeployable.pos.y - 1.75f, false);
            whichPenguin++;
            // Cycles Penguin1, Penguin2, Penguin3, Penguin4 and then back to Penguin1.
            if (whichPenguin > 4) {
                whichPenguin = 1;
            }

        }
        if (!unDeploy) {

            if (myLifeTime.expired() || myDeployable.health == 0) {

                myDeployable.SetAnimation("deploy_post");

                if (myDeployable.currentAnim != null) {
                    myDeployable.currentAnim.rewind();
                }

                unDeploy = true;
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
        // Unlike the other deployables, this removal has no client check, so it runs on every side
        // where update reaches the final frame.
        Deployable deployable = (Deployable)scriptedEntity;
        deployable.kill();
    }
}
