/*
 * A tower attack that runs once per second, while the tick timer is expired, from OnUpdate. It
 * gathers entities within 10 units of the tower's placeable into a reused buffer. If at least one
 * of them is a creature, it shows a shockwave at the tower, then damages every creature found and
 * plays a small explosion on each. A sound plays on every tick whether or not anything was hit.
 * The sprite uses the base sheet at upgrade level 0 and the upgraded sheet otherwise.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class AOETower : TowerScript
{
    private const float DamageRange = 10f;

    private const int DamageAmount = 18;

    private const float DamageTick = 1f;

    /// <summary>
    /// Filled by getEntitiesInRange on each tick. Both loops treat the first null slot as the end
    /// of the results, so at most 64 entities are looked at.
    /// </summary>
    private Entity[] nearCreatures = new Entity[64];

    /// <summary>
    /// This one-second interval gates the whole attack in OnUpdate. It is reset after each tick.
    /// </summary>
    private Timer damageTickTimer = new Timer(1.0);

    public override void OnCreated(TowerHardpoint hardpoint)
    {
        // Only upgrade level 0 gets the base sheet; any other level, on creation or through
        // OnUpdated, shows the upgraded frames.
        if (hardpoint.UpgradeValue == 0)
        {
            this.sprite = new Animation(new AnimationSheet("towers/aoe", 64, 64, "Custom/HueShader"), 0.11f, new int[]
			{
				0,
				1,
				2,
				3,
				4,
				5
			}, false);
        }
        else
        {
            this.sprite = new Animation(new AnimationSheet("towers/aoe_upgraded", 64, 64, "Custom/HueShader"), 0.11f, new int[]
			{
				0,
				1,
				2,
				3,
				4,
				5
			}, false);
        }
    }

    public override void OnUpgraded(TowerHardpoint hardpoint, int newUpgradeValue)
    {
        this.sprite = new Animation(new AnimationSheet("towers/aoe_upgraded", 64, 64, "Custom/HueShader"), 0.11f, new int[]
		{
			0,
			1,
			2,
			3,
			4,
			5
		}, false);
    }

    public override void OnUpdate(TowerHardpoint hardpoint)
    {
        if (this.damageTickTimer.expired())
        {
            hardpoint.placeable.world.getEntitiesInRange(hardpoint.placeable.GetPosition(), 10f, null, ref this.nearCreatures);
            // This first pass only checks whether any creature is present, so the shockwave is not
            // shown when only non-creature entities are in range.
            bool flag = false;
            for (int i = 0; i < this.nearCreatures.Length; i++)
            {
                if (this.nearCreatures[i] == null)
                {
                    break;
                }
                if (this.nearCreatures[i].entityTypeID == EntityType.Creature)
                {
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                Vector2 vector = hardpoint.placeable.GetPosition();
                AnimationEffect effect = new AnimationEffect(0f, 0f, "effects/shockwave", 256, 96, 0.11f, new int[]
				{
					0,
					1,
					2,
					3
				}, false);
                hardpoint.placeable.effects.addEffect(EffectDepth.Last, effect);
                for (int j = 0; j < this.nearCreatures.Length; j++)
                {
                    if (this.nearCreatures[j] == null)
                    {
                        break;
                    }
                    if (this.nearCreatures[j].entityTypeID == EntityType.Creature)
                    {
                        Creature creature = this.nearCreatures[j] as Creature;
                        // Damage grows linearly with upgrade level: level 0 deals 18, level 1
                        // deals 36, level 2 deals 54.
                        int Damage = AOETower.DamageAmount * (1 + hardpoint.UpgradeValue);
                        // A server applies damage with the final flag true. A game that is neither
                        // server nor client passes false. A pure client applies no damage and only
                        // shows the hit effect.
                        if (gc.net.IsServer)
                        {
                            creature.receiveDamage(DamageType.Explosive, Damage, null, DamageInfo.None, true);
                        }
                        else if (!gc.net.IsClient)
                        {
                            creature.receiveDamage(DamageType.Explosive, Damage, null, DamageInfo.None, false);
                        }
                        AnimationEffect effect2 = new AnimationEffect(1f, 1f, "effects/smallboom", 160, 160, 0.11f, new int[]
						{
							0,
							1,
							2,
							3
						}, false);
                        creature.effects.addEffect(EffectDepth.Last, effect2);
                    }
                }
            }
            // The reset happens after the scan, so the next tick comes one interval after this one
            // even when nothing was in range.
            this.damageTickTimer.reset();
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("sounds/microwave"), hardpoint.placeable.Middle);
        }
    }
}
