/*
 * Worm creature steered by the Willer states, with a point light that follows its position. The
 * light is dimmer at 0.4 brightness and radius 5 for the idle animation used while wandering. It
 * is brighter at 1.0 brightness and radius 8 for the animation used while following. SetAggro
 * changes the target: null means wander, and anything else means follow.
 */
using LitJson;
using UnityEngine;

[Factory("Creatures", "WillerWorm")]
public class WillerWorm : BaseCreature
{
    public DynamicPointLight Blinker;

    public Timer followTime = new Timer(2);

    public bool willerFollow = false;

    public override void BaseCreature_OnInit()
    {
        scriptedEntity.useNaviator = true;
        targetEntityTypeID = 2;
        scriptedEntity.mask = CollisionType.B;//Collide with terrain and entities
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.bounciness = 1.2f;
        scriptedEntity.minBouceVelocity = 0.1f;
        Blinker = scriptedEntity.EOSWorld.nLighting.CreatePointLight(scriptedEntity.pos, 5.0f, 0.4f);

        // Only a non-client instance drives the state machine. The global state lets
        // WillerGlobalAttach react in both wander and follow.
        if (!gc.net.IsClient)
        {
            FSM.ChangeState(WillerWander.i);
            FSM.SetGlobalState(WillerGlobalAttach.i);
        }

        scriptedEntity.nav.mass = 5.0f;
        scriptedEntity.nav.maxSpeed = 2;

        SetAnimation("animationIdle");

    }

    public override void BaseCreature_Update()
    {
        if (Blinker != null) Blinker.Position = scriptedEntity.pos;
    }

    public override void BaseCreature_OnAnimationChange(string newAnimation)
    {
        switch (newAnimation)
        {
            case "animationIdle":
                Blinker.brightness = 0.4f;
                Blinker.radius = 5.0f;
                break;
            case "animation":
                Blinker.brightness = 1.0f;
                Blinker.radius = 8.0f;
                break;
        }
    }

    public void SetAggro(IAggroTarget _target)
    {
        if (_target == null)
        {
            SetMostHated(null);
            FSM.ChangeState(WillerWander.i);
        }
        else
        {
            SetMostHated(_target);
            FSM.ChangeState(WillerFollow.i);
        }
    }

    public override void onKill()
    {

        // The light is removed from the world's lighting before the base kill logic runs.
        if (Blinker != null)
        {
            scriptedEntity.EOSWorld.nLighting.RemoveLightSource(Blinker);
        }

        base.onKill();
    }
}
