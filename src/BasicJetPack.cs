/*
 * Jetpack behaviour for a player: activating in the air sets the owner's gravity factor to zero
 * and pushes a vertical acceleration. Each update then charges energy on a timer, ends the flight
 * when energy hits zero, and watches the change from wasGravityFactor to gravityFactor to start,
 * loop and stop sounds that follow the owner. A point light created on activation flickers above
 * the owner and is removed on deactivation. Acceleration stays at its default of -10 until OnEquip
 * copies the pack's thrust power.
 */
using UnityEngine;
using System;

[FactoryAttribute("Packs", "BasicPack")]
public class BasicJetPack : Pack
{
    private SoundInstance jetpackStart = null;
    private SoundInstance jetpackEnd = null;
    private SoundInstance jetpackLoop = null;
    private DynamicPointLight JetLight;

    private Animation packEffect = null;

    private Timer energyTimer = new Timer(0);
    private int EnergyDrain = 1;
    private float TimePerDrain = 1;

    private float Acceleration = -10;

    private System.Random random = new System.Random();

    public BasicJetPack()
    {
    }

    public override void OnUpdate()
    {
        if (packEffect != null)
        {
            packEffect.update();
        }

        // The drain per charge is the fuel inefficacy reduced by the pack-efficiency attribute and
        // truncated; inefficacy 10 with modifier 0.25 gives (int)7.5 = 7.
        if (owner != null && owner.Stats != null)
            EnergyDrain = (int)(packData.FuelInefficacy * (1.0f - owner.Stats.attributes[PlayerAttribute.PackEfficiencyModifier]));
        else
            EnergyDrain = packData.FuelInefficacy;

        // With pack flying disabled by stats, gravity is restored and vertical thrust cleared
        // every frame, and energy, sounds and light are left untouched.
        if (owner.Stats.disablePackFlying)
        {
            owner.gravityFactor = owner.Stats.attributes[PlayerAttribute.GravityFactorModifier];
            owner.accel.y = 0;
            return;
        }

        // A zero gravity factor marks thrust in progress; when the timer's delta is positive a
        // charge is taken and the timer is set again to TimePerDrain, spacing the charges.
        if (active && owner.gravityFactor == 0.0f)
        {
            if (energyTimer.delta() > 0)
            {
                owner.drainEnergy(EnergyDrain, owner);
                energyTimer.set(TimePerDrain);

                // Running dry ends the flight through the same path as a manual deactivation.
                if (owner.energy == 0)
                {
                    OnDeactivate();
                }
            }
        }

        // While standing at normal gravity the timer keeps being set to 0.75, so the first charge
        // of the next flight waits on that value rather than on TimePerDrain.
        if (owner.standing && owner.gravityFactor == owner.Stats.attributes[PlayerAttribute.GravityFactorModifier] && energyTimer.delta() > 0)
        {
            energyTimer.set(0.75f);
        }

        // Gravity went from zero back to normal this frame: the flight is over, so its sounds end.
        if (owner.wasGravityFactor == 0.0f && owner.gravityFactor == owner.Stats.attributes[PlayerAttribute.GravityFactorModifier])
        {
            StopJetPackSounds();
        }

        // Gravity went from normal to zero this frame: the start sound plays at the owner.
        if (owner.wasGravityFactor == owner.Stats.attributes[PlayerAttribute.GravityFactorModifier] && owner.gravityFactor == 0.0f)
        {
            SoundData startSound = EGame.i.getDatabase().getTangible<SoundData>(packData.startSound);
            this.jetpackStart = gc.system.sound.Play(startSound, owner.pos);
        }

        if (jetpackStart != null && jetpackStart.done == false)
            jetpackStart.Position = owner.pos;

        if (jetpackEnd != null && jetpackEnd.done == false)
            jetpackEnd.Position = owner.pos;

        // The loop starts only once thrust has held for two frames and the start sound is past
        // 0.4, and only while no loop instance is held; StopJetPackSounds clears it.
        if (owner.wasGravityFactor == 0.0f && owner.gravityFactor == 0.0f && jetpackLoop == null && jetpackStart != null && jetpackStart.time > 0.4f)
        {
            SoundData loopSound = EGame.i.getDatabase().getTangible<SoundData>(packData.loopSound);
            this.jetpackLoop = gc.system.sound.Play(loopSound, owner.pos);
            jetpackLoop.loop = true;
        }

        if (jetpackLoop != null)
        {
            jetpackLoop.Position = owner.pos;
        }

        if (JetLight != null)
        {
            // The light sits two units above the owner.
            Vector2 position = owner.pos;
            position.y = position.y + 2.0f;

            JetLight.Position = position;

            //Handle the flickering of the light
            int myVal = random.Range(65, 90);
            // A roll of 72 gives brightness 0.72.
            JetLight.brightness = myVal / 100.0f;
        }
    }

    public override void OnActivate()
    {
        // Activation is ignored on the ground or with no energy.
        if (owner.standing == false && owner.energy > 0)
        {
            active = true;
            owner.gravityFactor = 0f;
            owner.accel.y = Acceleration;
            JetLight = owner.EOSWorld.nLighting.CreatePointLight(owner.pos, 4.0f, .9f);
            owner.flying = true;
        }
    }

    public override void OnDeactivate()
    {
        // Only a flying owner has gravity, thrust and light restored; the sounds are stopped in
        // every case.
        if (owner.flying == true)
        {
            if (JetLight != null)
            {
                owner.EOSWorld.nLighting.RemoveLightSource(JetLight);
                JetLight = null;
            }

            active = false;
            owner.gravityFactor = owner.Stats.attributes[PlayerAttribute.GravityFactorModifier];
            owner.accel.y = 0;
            owner.flying = false;
        }

        StopJetPackSounds();
    }

    public override void OnEquip()
    {
        if (packData.packAnimation != null)
            packEffect = new Animation(packData.packAnimation);

        // OnActivate copies this value into owner.accel.y.
        Acceleration = packData.ThrustPower;
    }

    public override void OnDraw()
    {
        if (owner.flying == true && packEffect != null)
        {
            packEffect.flipX = owner.Flipped;
            packEffect.draw(owner.pos.x + 0.55f, owner.pos.y + 1f, Color.white);
        }
    }

    public override void StopJetPackSounds()
    {
        // The end sound plays only while a start or loop instance is held, and both are cleared
        // here, so repeated calls play it once.
        if (jetpackStart != null || jetpackLoop != null)
        {
            SoundData endSound = EGame.i.getDatabase().getTangible<SoundData>(packData.endSound);
            gc.system.sound.Play(endSound, this.owner.pos);
            if (jetpackLoop != null)
            {
                jetpackLoop.Stop();
                jetpackLoop = null;
            }
            if (jetpackStart != null)
            {
                jetpackStart.Stop();
                jetpackStart = null;
            }
        }

    }

    public override void SetVisualPackEffect(AnimationData animData)
    {
        packEffect = new Animation(animData);
    }

    public override void ResetVisualPackEffect()
    {
        packEffect = new Animation(packData.packAnimation);
    }
        
}
