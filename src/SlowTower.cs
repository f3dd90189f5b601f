/*
 * Periodically slows nearby creatures. Each time applyEffectTimer expires, OnUpdate restores the
 * speeds it changed on the last pulse, then re-queries entities within SlowRange, scales their
 * maxVel and plays effects and a sound. nearCreatures carries over between pulses and is how the
 * tower remembers whom it slowed. oldMaxVel on each entity holds the unslowed speed, and
 * Vector2.zero there means none is stored.
 */
using UnityEngine;

public class SlowTower : TowerScript
{
    const float TargetingRange = 10f;
    const float SlowRange = 10f;

    /// <summary>
    /// Pulse period; reset() restarts it after every pulse, so restore and re-slow happen together
    /// once per period.
    /// </summary>
    Timer applyEffectTimer = new Timer(2d);
    /// <summary>
    /// Filled by getEntitiesInRange. Every loop treats the first null slot as the end of the list,
    /// so at most 64 entities are handled.
    /// </summary>
    Entity[] nearCreatures = new Entity[64];

    public override void OnCreated(TowerHardpoint hardpoint)
    {
        // Upgrade value 0 picks the sandy sheet and any other value the metal one; OnUpgraded
        // always switches to metal.
        if (hardpoint.UpgradeValue == 0)
        {
            sprite = new Animation(new AnimationSheet("r3_175_tower_Radio_sandy", 64, 64, "gun"), 0.11f, new int[] { 0, 1, 2, 3, 4, 5 }, false);
        }
        else
        {
            sprite = new Animation(new AnimationSheet("r3_175_tower_Radio_metal", 64, 64, "gun"), 0.11f, new int[] { 0, 1, 2, 3, 4, 5 }, false);
        }
    }

    public override void OnUpgraded(TowerHardpoint hardpoint, int newUpgradeValue)
    {
        sprite = new Animation(new AnimationSheet("r3_175_tower_Radio_metal", 64, 64, "gun"), 0.11f, new int[] { 0, 1, 2, 3, 4, 5 }, false);
    }

    public override void OnDestroy(TowerHardpoint hardpoint)
    {
        for (int i = 0; i < nearCreatures.Length; i++)
        {
            if (nearCreatures[i] == null)
                break;

            // Only entities with a stored speed are restored, and the marker is cleared so that
            // speed cannot be restored twice.
            if (nearCreatures[i].oldMaxVel != Vector2.zero)
            {
                nearCreatures[i].maxVel = nearCreatures[i].oldMaxVel;
                nearCreatures[i].oldMaxVel = Vector2.zero;
            }
        }
    }

    public override void OnUpdate(TowerHardpoint hardpoint)
    {
        for (int i = 0; i < nearCreatures.Length; i++)
        {
            if (nearCreatures[i] == null)
                break;

            if (nearCreatures[i].entityTypeID != (int)EntityType.Creature)
                continue;

            // Restoring happens only on a pulse tick, just before the re-query overwrites the
            // array. Creatures that left range end at full speed, while those still in range are
            // slowed again from their restored speed.
            if (applyEffectTimer.expired() && nearCreatures[i].oldMaxVel != Vector2.zero)
            {
                nearCreatures[i].maxVel = nearCreatures[i].oldMaxVel;
                nearCreatures[i].oldMaxVel = Vector2.zero;
            }
        }

        if (applyEffectTimer.expired())
        {
            hardpoint.placeable.world.getEntitiesInRange(hardpoint.placeable.GetPosition(), SlowRange, null, ref nearCreatures);
            
            bool hasCreatures = false;
            for (int i = 0; i < nearCreatures.Length; i++)
            {
                if (nearCreatures[i] == null)
                    break;

                if (nearCreatures[i].entityTypeID != (int)EntityType.Creature)
                    continue;

                hasCreatures = true;
                break;
            }

            if (hasCreatures)
            {
                // Add Chill Effect
               
                Vector2 placeablePosition = hardpoint.placeable.GetPosition();

                AnimationEffect effc = new AnimationEffect(0f, 0f, "rockwave", 256, 96, 0.11f, new int[] { 0, 1, 2, 3}, false);
                hardpoint.placeable.effects.addEffect(EffectDepth.Last, effc);

                for (int i = 0; i < nearCreatures.Length; i++)
                {
                    if (nearCreatures[i] == null)
                        break;

                    if (nearCreatures[i].entityTypeID != (int)EntityType.Creature)
                        continue;

                    Creature creature = nearCreatures[i] as Creature;

                    // Only a creature with no stored speed is slowed, so slows never compound.
                    // Example: maxVel (8, 20) becomes (2, 5) at upgrade 1 and (4, 10) at any other
                    // upgrade value.
                    if (creature.oldMaxVel == Vector2.zero)
                    {
                        creature.oldMaxVel = creature.maxVel;
                        if (hardpoint.UpgradeValue == 1) creature.maxVel *= 0.25f;
                        else creature.maxVel *= 0.5f;
                    }

                    // The frost effect is added to every creature in range on each pulse, even one
                    // already slowed.
                    AnimationEffect eff = new AnimationEffect(1f, 1f, "r3_175_effect_frostspike_002", 160, 160, 0.11f, new int[] { 0, 1, 2, 3 }, false);
                    creature.effects.addEffect(EffectDepth.Last, eff);

                    
                }
            }

            applyEffectTimer.reset();

            // The sound plays on every pulse, whether or not any creature was found.
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("TowerZeroSoundUpdated"), hardpoint.placeable.Middle);
        }
    }
}
