/*
 * A floating creature that ignores terrain, gravity and damage, wanders slowly through its
 * steering navigator, and stays near its spawn point. Each update it steers back toward home when
 * more than 2 units away, damps vertical wandering, and turns its sprite to face the direction it
 * moves. Activation by a player does nothing.
 */
using UnityEngine;

[Factory("Creatures", "GilbertFineousQuest4")]
public class GilbertFineousQuest4 : BaseCreature
{
    public Timer followTime = new Timer(2f);
    public Timer moveLoopDelay = new Timer(1f);

    public bool willerFollow = false;

    public bool hasOwner = false;

    public AggroTarget[] _aggroTargets;

    public PlayerEntity playerOwner;

    private Vector2 home = Vector2.zero;

    public GilbertFineousQuest4()
    { }

    public override void BaseCreature_OnInit()
    {
        scriptedEntity.ignoreTerrain = true;
        scriptedEntity.useNaviator = true;
        scriptedEntity.nav.SetConfiguration(new SteeringConfiguration()
        {
            wanderPower = 0.25f
        });
        scriptedEntity.nav.maxSpeed = 1f;
        // Home is the position at init and stays fixed afterwards.
        home = scriptedEntity.pos;

        targetFactionID = (int)Faction.Player;
        targetEntityTypeID = (int)EntityType.Player;

        scriptedEntity.gravityFactor = 0f;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.bounciness = 1.2f;
        scriptedEntity.minBouceVelocity = 0.1f;

        scriptedEntity.ignoreDamage = true;

        SetAnimation("CaveEggIdle");
    }

    public override void BaseCreature_Update()
    {
        // Compares squared distance to avoid a square root: 4 means 2 units. For example, being 3
        // units away gives 9 > 4, so it steers home.
        if ((home - scriptedEntity.pos).sqrMagnitude > 4)
        {
            scriptedEntity.nav.steering.wanderTarget = (home - scriptedEntity.pos).normalized;
            scriptedEntity.nav.forward = scriptedEntity.nav.steering.wanderTarget;
            // Sets target, forward and velocity to the same unit vector, so the turn toward home
            // takes effect at once.
            scriptedEntity.nav.velocity = scriptedEntity.nav.steering.wanderTarget;
        }

        // Applied every update, so the vertical part of the wander target shrinks by a third each
        // update.
        scriptedEntity.nav.steering.wanderTarget.y *= 0.66f;

        if (scriptedEntity.currentAnim != null)
            scriptedEntity.currentAnim.flipX = scriptedEntity.nav.forward.x > 0;
    }

    protected override void BaseCreature_OnActivated(PlayerEntity activator)
    {
    }
}
