/*
 * Tower hardpoint behaviour that locks onto the nearest creature in range, deals thermal damage to
 * it on a fixed tick and shows a laser to it while locked. A search runs only when the aggro timer
 * has expired and no target is held; a target is dropped once killed or out of range, which also
 * stops the beam sound. The laser is added in OnCreated, placed from the target in OnDraw and
 * removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class BeamTower : TowerScript
{
    private const float TargetingRange = 15.0f;
    private const int Damage = 15;

    private Timer aggroTimer = new Timer(2.0f);
    private Timer damageTickTimer = new Timer(0.25f);
    private Laser laser;

    /// <summary>
    /// Filled in place by getEntitiesInRange; the scan stops at the first null entry.
    /// </summary>
    private Entity[] nearCreatures = new Entity[64];
    private Creature attackTarget = null;

    private SoundInstance beamSound = null;

    public BeamTower()
    {
    }

    public override void OnCreated(TowerHardpoint hardpoint)
    {
        // Upgrade value 0 uses the first sheet and any other value uses the second; OnUpgraded
        // always switches to the second.
        if (hardpoint.UpgradeValue == 0)
            sprite = new Animation(new AnimationSheet("Animation/Placeables/Tower_Beam_01", 64, 64, "Placeables"), 0.11f, new[] { 0, 1, 2, 3, 4, 5 }, false);
        else
            sprite = new Animation(new AnimationSheet("Animation/Placeables/Tower_Beam_02", 64, 64, "Placeables"), 0.11f, new[] { 0, 1, 2, 3, 4, 5 }, false);

        laser = hardpoint.placeable.world.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>("EcoTowerLaser_01"));
    }

    public override void OnUpgraded(TowerHardpoint hardpoint, int newUpgradeValue)
    {
        sprite = new Animation(new AnimationSheet("Animation/Placeables/Tower_Beam_02", 64, 64, "Placeables"), 0.11f, new[] { 0, 1, 2, 3, 4, 5 }, false);
    }

    public override void OnDraw(TowerHardpoint hardpoint)
    {
        if(attackTarget != null)
        {
            Vector2 start = hardpoint.placeable.GetPosition();
            if(laser != null)
            {
                laser.SetPosition(start.x, start.y, attackTarget.GetPosition().x, attackTarget.GetPosition().y);
                laser.SetEndHit(true);
                laser.SetVisible(true);
            }
        }
        else
        {
            if(laser != null)
            {
                laser.SetVisible(false);
            }
        }
    }

    public override void OnUpdate(TowerHardpoint hardpoint)
    {
        if (aggroTimer.expired() && attackTarget == null)
        {
            hardpoint.placeable.world.getEntitiesInRange(hardpoint.placeable.GetPosition(), TargetingRange, null, ref nearCreatures);

            // Squared distances are compared, with int.MaxValue as the starting "none yet" value.
            float distance = int.MaxValue;

            for (int i = 0; i < nearCreatures.Length; ++i)
            {
                if (nearCreatures[i] == null)
                    break;

                // Only creatures are candidates; other entity types are skipped.
                if (nearCreatures[i].entityTypeID != EntityType.Creature)
                    continue;

                var dist = (nearCreatures[i].pos - hardpoint.placeable.GetPosition()).sqrMagnitude;

                if (dist < distance)
                {
                    distance = dist;
                    attackTarget = nearCreatures[i] as Creature;
                }
            }

            // Both timers restart after every search, so the first damage tick comes a full tick
            // after locking on.
            damageTickTimer.reset();
            aggroTimer.reset();
        }

        if (attackTarget != null && attackTarget._killed)
            attackTarget = null;

        if (attackTarget != null)
        {
            var dist = (attackTarget.pos - hardpoint.placeable.GetPosition()).sqrMagnitude;

            // The squared distance is compared with 15² = 225, so a target at 16 units (256) is
            // dropped.
            if (dist > TargetingRange * TargetingRange)
                attackTarget = null;
        }

        // Damage scales with upgrade level: level 0 deals 15, level 2 deals 45.
        int damage = Damage * (1 + hardpoint.UpgradeValue);

        //Deal damage.
        if (attackTarget != null && damageTickTimer.expired())
        {
            // The server applies damage with the default arguments; a game that is neither server
            // nor client uses the overload with DamageInfo.None and false; a client deals none.
            if (gc.net.IsServer)
            {
                attackTarget.receiveDamage(DamageType.Thermal, damage, null);
            }
            else if (gc.net.IsClient == false)
            {
                attackTarget.receiveDamage(DamageType.Thermal, damage, null, DamageInfo.None, false);
            }

            damageTickTimer.reset();

            // The beam sound starts on the first tick and keeps its instance until the target is
            // lost.
            if (beamSound == null)
                beamSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("FX_EcoTower_Audio_03"), hardpoint.placeable.Middle);
        }

        if (attackTarget == null && beamSound != null)
        {
            beamSound.Stop();
            beamSound = null;
        }
    }

    public override void OnDestroy(TowerHardpoint hardpoint)
    {
        // Frees the laser added in OnCreated.
        if (laser != null)
            Laser.Remove(laser);
    }
}
