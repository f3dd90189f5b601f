/*
 * A floating jelly creature. On init it sets its scripted entity to fly without gravity, bounce
 * off terrain and steer with the navigator, and gives it a random hue. When not a client, it also
 * starts the state machine in JellyWander with JellyGlobalShock as the global state. Each update
 * drives a blinking light and a flying sound repeated at random intervals, then runs the base
 * creature update. Pursuit and dazed tuning comes from the creature's custom data, and the public
 * timers and flags here are read and written by the Jelly state classes.
 */
using UnityEngine;

[Factory("Creatures", "Jelly")]
public class Jelly : BaseCreature
{
    public TraceResult lastTrace;
    public Timer applyEffectTimer = new Timer(4);
    public bool blinkerOn;
    public Timer dazedTimer = new Timer(1.5);
    public bool friendlyBlink;
    public float wallGrindTime;
    public Timer blinkTime = new Timer(8);

    public Vector2 dazedSpeedRange = Vector2.zero;
    public float dazedTime;
    public string effectUsed = string.Empty;
    public Vector2 pursuteSpeedRange = Vector2.zero;

    public Timer soundCoolDown = new Timer(1);
    public Timer flySoundCoolDown = new Timer(5);
    public Jelly()
    {
    }

    public override void BaseCreature_OnInit()
    {
        scriptedEntity.useNaviator = true;
        targetEntityTypeID = 2;
        targetFactionID = 1;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.bounciness = 2f;
        scriptedEntity.minBouceVelocity = 1f;
        scriptedEntity.ignoreGravity = true;
        ((Creature) scriptedEntity).SetHue(scriptedEntity.random.Range(0.1f, 1f));
        // The state machine states are only set when not a client, so a client never enters them
        // here.
        if (!gc.net.IsClient)
        {
            FSM.ChangeState(JellyWander.i);
            FSM.SetGlobalState(JellyGlobalShock.i);
        }

        CustomTangibleLoad();
        scriptedEntity.nav.mass = 5;
        scriptedEntity.nav.maxSpeed = 2;
    }

    public override void BaseCreature_Update()
    {
        BlinkerToggle();
        if (flySoundCoolDown.expired())
        {
            PlaySound("FX/PointOfInterest_Jelly_Flying", true);
            flySoundCoolDown.reset();
            flySoundCoolDown.randomize();
        }

        base.BaseCreature_Update();
    }

    public void BlinkerToggle()
    {
        if (blinkerOn)
        {
            // The light fades as the animation advances: frame 2 of an 8-frame sequence gives 1 -
            // 0.25 = 0.75 as the first SetLight argument.
            var normFrame = (float) scriptedEntity.currentAnim.frame / scriptedEntity.currentAnim.sequence.Length;

            SetLight(1f - normFrame, 5f);

            // The light only switches off once blinkTime has run out and there is no hated target;
            // while a target exists it keeps fading with the animation.
            if (blinkTime.expired() && MostHated == null)
            {
                SetLight(0, 0);
                blinkerOn = false;
            }
        }
    }

    public void CustomTangibleLoad()
    {
        // The last argument of each lookup is the fallback value. The "none" fallback for
        // effectUsed is what JellyGlobalShock checks to skip applying an effect.
        CreatureData.customData.getVector2("dazedSpeedRange", out dazedSpeedRange, new Vector2(4, 10));
        CreatureData.customData.getFloat("dazedTime", out dazedTime, 1.5f);
        CreatureData.customData.getVector2("pursueSpeedRange", out pursuteSpeedRange, new Vector2(5, 9));
        CreatureData.customData.getString("effectUsed", out effectUsed, "none");
    }
}
