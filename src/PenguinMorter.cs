/*
 * Scripted projectile that bursts on touching a player, or a creature whose CreatureDetail is
 * NONE. The burst damages players and such creatures within DamageRange and then kills the
 * projectile. onKill adds an explosion effect and a blast indicator sized to the damage radius,
 * and plays a sound.
 */
using UnityEngine;

[Factory("Projectiles", "PenguinMorter")]
public class PenguinMorter : ScriptedEntityBehaviour {

    public int Damage = 5;
    public float DamageRange = 6.0f;

        public PenguinMorter() {
    }

        public override void init() {
        // The near-entity range of 15 is larger than the default DamageRange of 6.
        scriptedEntity.nearEntityRange = 15.0f;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.A;

        base.init();
    }

        public override void check(Entity other) {
        if (other.entityTypeID == EntityType.Player) // Player
        {
            ApplyDamge();
            SoundKill();
        }

        if (other.entityTypeID == EntityType.Creature) // Creature
        {
            ScriptedEntity entity = ((ScriptedEntity)other);
            BaseCreature script = (BaseCreature)entity.script;
            if (script.MyCreatureDetail == BaseCreature.CreatureDetail.NONE) {
                ApplyDamge();
                SoundKill();
            }
        }

        base.check(other);
    }

        public override void collideTerrain(TraceResult trace) {
        base.collideTerrain(trace);
    }

        public override void onKill() {
        SoundKill();
        AnimationEffect anEffect = new AnimationEffect(scriptedEntity.pos.x, scriptedEntity.pos.y, "test", 64, 64, 0.05f, new int[] { 0, 1, 2, 3, 4, 6 }, false);
        scriptedEntity.EOSWorld.spriteEffects.addEffect(EffectDepth.Foreground, anEffect);
        // The blast radius is DamageRange truncated to an int, 6 by default.
        BlastIndicator.SetIndicator((int)DamageRange, scriptedEntity.pos.x, scriptedEntity.pos.y, scriptedEntity.EOSWorld, 0, -1);
        var sfxEntry = EGame.i.getDatabase().getTangible<SoundData>("249cc4f1-5973-f2cf-50e1-b69e5693553b");
        gc.system.sound.Play(sfxEntry, scriptedEntity.pos);

            base.onKill();
    }

        public void ApplyDamge() {
        foreach (Entity entity in scriptedEntity.nearEntities) {
            // The first null entry ends the whole scan, not just that entry.
            if (entity == null) break;
            if (Vector2.Distance(entity.pos, scriptedEntity.pos) <= DamageRange) {
                // Players take Damage of toxic damage, 5 by default. Creatures with CreatureDetail
                // NONE take a fixed 20. Other entity types and other creatures are not touched.
                if (entity.entityTypeID == EntityType.Player || entity.entityTypeID == EntityType.Creature) // Player or Creature
                {
                    if (entity.entityTypeID == EntityType.Player) {
                        ((EoSEntity)entity).receiveDamage(DamageType.Toxic, Damage, scriptedEntity);
                    } else {
                        ScriptedEntity condemned = ((ScriptedEntity)entity);
                        BaseCreature script = (BaseCreature)condemned.script;
                        if (script.MyCreatureDetail == BaseCreature.CreatureDetail.NONE) {
                            ((EoSEntity)entity).receiveDamage(DamageType.Toxic, 20, scriptedEntity);
                        }
                    }
                }
            }
        }
        // The projectile dies after one burst, whether or not anything was hit.
        scriptedEntity.kill();
    }

        public void SoundKill() {
    }
}
