/*
 * Two states drive the penguin on the host. Wander roams, scans ahead for faction 1 entities and
 * hates them, while Attack throws one rocket and then clears hate. Hate changes move between the
 * states: a non-null target leads to Attack and a null target leads to Wander. Each state is a
 * shared static instance, so it keeps no per-penguin data.
 */
using System;
using UnityEngine;

public class TorpedoPenguinAttack : FState<BaseCreature>
{
    public static TorpedoPenguinAttack i = new TorpedoPenguinAttack();

    public void doEnter(FSM<BaseCreature> fsm, TorpedoPenguin penguin)
    {
        penguin.StopRocketJump();
        if ( penguin.scriptedEntity.standing )
            penguin.SetAnimation("TorpedoPenguinThrow");
        else
            penguin.SetAnimation("TorpedoPenguinThrowJump");
    }

    public void OnAnimationFrame(FSM<BaseCreature> fsm, TorpedoPenguin penguin, String animationName, int frame, int loop)
    {
        // The rocket leaves on frame 5 of the throw, one unit above the creature's position. It
        // faces +x when the sprite is flipped and -x otherwise.
        if (frame == 5)
        {
            Vector2 position = penguin.scriptedEntity.pos;
            position.y += 1;
            ProjectileConfig config = new ProjectileConfig
            {
                position = position,
                muzzleForward = new Vector2(penguin.scriptedEntity.currentAnim.flipX ? 1 : -1, 0),
                fireSpeed = 20,
                maxLifeTime = 5f,
                brightness = 0.23f,
                lightRadius = 5f
            };

            // spawn projectile
            penguin.FireProjectile(EGame.i.getDatabase().getTangible<ProjectileData>("Dortario_HomingRocket"), config);
            // Clearing hate after the throw is what can bring an OnHateChange with a null target,
            // and so the switch back to Wander.
            penguin.ClearHate(0);
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, TorpedoPenguin penguin, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget == null)
            fsm.ChangeState(TorpedoPenguinWander.i);
    }
}

public class TorpedoPenguinWander : FState<BaseCreature>
{
    public static TorpedoPenguinWander i = new TorpedoPenguinWander();

    public void doEnter(FSM<BaseCreature> fsm, TorpedoPenguin penguin)
    {
        penguin.scriptedEntity.accel.x = BaseCreature.rand.NextDouble() > 0.5 ? penguin.CreatureData.maxSpeed : -penguin.CreatureData.maxSpeed;
        penguin.SetAnimation("TorpedoPenguinJump");
    }

    public void doExecute(FSM<BaseCreature> fsm, TorpedoPenguin penguin)
    {
        if (penguin.scriptedEntity.EOSWorld == null)
            return;

	    float xStart = penguin.scriptedEntity.pos.x + 0.5f;
	    float yStart = penguin.scriptedEntity.pos.y + 0.5f;
	    // The ray starts half a unit along each axis from the position and runs 10 units in the
	    // facing direction, matching the rocket's direction rule.
	    float xVel = penguin.scriptedEntity.currentAnim.flipX ? 10f : -10f;
        float yVel = 0;
	    int entsHit = penguin.scriptedEntity.EOSWorld.raycastEntities(xStart, yStart, xVel, yVel, penguin.scriptedEntity,
            ref penguin.raycastEntities );

        if (entsHit != 0)
        {
            // The buffer is read up to its first null entry, and only faction 1 entities gain 0.5
            // hate.
            foreach (Entity ent in penguin.raycastEntities)
            {
                if (ent == null)
                    break;

                if (ent.factionID == 1)
                {
                    penguin.AddHate((IAggroTarget)ent, 0.5f );
                }
            }
        }
    }

    public void collideTerrain(FSM<BaseCreature> fsm, TorpedoPenguin penguin, TraceResult trace)
    {
        if ( trace.collision.x)
        {
            if (BaseCreature.rand.NextDouble() > 0.5 && penguin.scriptedEntity.standing)
            {
                // Random.Next excludes its upper bound, so only jump presets 0 and 1 are picked
                // here.
                penguin.UseRocketPack(BaseCreature.rand.Next(0, 2));
            }
            else
            {
                // Otherwise the penguin turns round by reversing its horizontal acceleration.
                penguin.scriptedEntity.accel.x = -penguin.scriptedEntity.accel.x;
            }
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, TorpedoPenguin penguin, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null)
            fsm.ChangeState(TorpedoPenguinAttack.i);
    }
}
