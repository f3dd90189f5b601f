/*
 * Drives a flying creature that steers through its navigator to pursue a player, becomes dazed
 * after touching one, and stops pursuing when its target is lost. HeadHunterBash loads speed
 * ranges and daze time from custom data. On the server it starts in HeadHunterBashAttack, with
 * HeadHunterBashGlobalDamage as a global state that watches contacts. A contact with the player
 * faction switches to Dazed, Dazed goes back to Attack when its timer expires, and losing the
 * target leads to HeadHunterReturnHome until a player target appears.
 */
using System;
using UnityEngine;

[Factory("Creatures", "HeadHunterBash")]
public class HeadHunterBash : BaseCreature {

    public Timer applyEffectTimer = new Timer(2f);
    public float wallGrindTime;


    /// <summary>
    /// Minimum (x) and maximum (y) navigator speed while dazed; defaults 4 to 10.
    /// </summary>
    public Vector2 dazedSpeedRange = Vector2.zero;

    public float dazedTime = 0f;
    /// <summary>
    /// Minimum and maximum pursuit speed; defaults 5 to 9.
    /// </summary>
    public Vector2 pursuteSpeedRange = Vector2.zero;

    public string effectUsed = string.Empty;


    public Timer dazedTimer = new Timer(1.5f);
    /// <summary>
    /// Delays the movement sound loop by 1 s after spawn.
    /// </summary>
    public Timer moveLoopDelay = new Timer(1d);

    public Vector2 startingPos = Vector2.zero;

    public override void BaseCreature_OnInit() {

        //For any navigator issues
        scriptedEntity.useNaviator = true;
        targetEntityTypeID = (int)EntityType.Player;
        targetFactionID = (int)Faction.Player;

        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        // Flies freely with no terrain collision or gravity; movement comes from the navigator.
        scriptedEntity.ignoreTerrain = true;
        scriptedEntity.ignoreGravity = true;

        faceMostHated = false;

        startingPos = scriptedEntity.pos;

        if(!gc.net.IsClient) {
            FSM.ChangeState(HeadHunterBashAttack.i);
            FSM.SetGlobalState(HeadHunterBashGlobalDamage.i);
        }


        CustomTangibleLoad();


        scriptedEntity.nav.mass = 10f;
        scriptedEntity.nav.maxSpeed = 10f;
        SetAnimation("HeadHunterMove");

    }

    public override void BaseCreature_Update() {
        if(moveLoopDelay.expired())
        {
            moveLoopDelay.reset();
            // Pausing right after the reset means the loop is started only once.
            moveLoopDelay.pause();
            PlayLoop("HHMove");
        }
        // The sprite is flipped only while moving right.
        scriptedEntity.currentAnim.flipX = scriptedEntity.vel.x > 0f ? true : false;
    }

    public void CustomTangibleLoad() {
        CreatureData.customData.getVector2("BashDazedRange", out dazedSpeedRange, new Vector2(4f, 10f));

        CreatureData.customData.getFloat("BashDazedTime", out dazedTime, 1.5f); 

        CreatureData.customData.getVector2("BashPursueRange", out pursuteSpeedRange, new Vector2(5f, 9f));
    }

    public override void BaseCreature_recieveDamage(DamageType damageType, int amount, Entity from) {
        PlaySound("HHAttacked", true);
    }

    public override void BaseCreature_onKill() {
        PlaySound("HHKill", true);
    }
}

public class HeadHunterBashAttack : FState<BaseCreature>
{

    public static HeadHunterBashAttack i = new HeadHunterBashAttack();

    public void doEnter( FSM<BaseCreature> fsm , HeadHunterBash _entity)
    {
        _entity.scriptedEntity.useNaviator = true;

        _entity.scriptedEntity.maxVel = new Vector2(8f, 20f); //so, how fast do you want to go?

        UpdatePursuit(fsm, _entity.MostHated);
        // Each entry picks a new pursuit speed within pursuteSpeedRange.
        fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Range(_entity.pursuteSpeedRange.x, _entity.pursuteSpeedRange.y);

        _entity.wallGrindTime = 0;

    }

    public void OnHateChange( FSM<BaseCreature> fsm , HeadHunterBash _entity , IAggroTarget oldTarget , IAggroTarget newTarget)
    {
        if (newTarget != null)
        {
            _entity.PlaySound("HHChase", true);
            _entity.SetAnimation("HeadHunterChase");
            // A new target retargets pursuit steering without leaving the state.
            UpdatePursuit(fsm, newTarget);
        }
        else
        {
            fsm.ChangeState(HeadHunterReturnHome.i);
        }
    }


    /// <summary>
    /// Points steering at the target's navigator with a small wander; skipped for null,
    /// untargetable or non-EoSEntity targets.
    /// </summary>
    private void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target)
    {
        if (target == null) { return; }
        if (target.GetEoSEntity().IsTargetable() == false) { return; }
        if(target is EoSEntity) {
            var entityPursuit = (EoSEntity)target;
            fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration() {
                pursuitNav = entityPursuit.nav,
                pursuitPower = 16f,
                wanderRadius = 15f,
                wanderDistance = 0.5f,
                wanderJitter = 2f,
                wanderPower = 4f
            });
        }
    }

}


/// <summary>
/// Head hunter dazed. The Head hunter wanders slowly for a while, then goes back to attacking.
/// </summary>


public class HeadHunterBashDazed : FState<BaseCreature>
{
    public static HeadHunterBashDazed i = new HeadHunterBashDazed();

    /// <summary>
    /// Starts the state
    /// </summary>
    /// <param name="entity">Entity.</param>
    public void doEnter( FSM<BaseCreature> fsm , HeadHunterBash _entity)
    {
        // Wander-only steering with no pursuit target.
        fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration() {
            wanderRadius = 16f,
            wanderDistance = 0.5f,
            wanderJitter = 2f,
            wanderPower = 7f
        });

        fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Range(_entity.dazedSpeedRange.x, _entity.dazedSpeedRange.y);

        // dazedTime defaults to 1.5.
        _entity.dazedTimer.set(_entity.dazedTime);

    }

    /// <summary>
    /// Executes the entity
    /// </summary>
    /// <param name="entity">Entity.</param>
    public void doExecute( FSM<BaseCreature> fsm , HeadHunterBash _entity)
    {
        if(_entity.dazedTimer.expired()) {
            // If the previous state was also Dazed, re-enters Dazed, which restarts the timer and
            // picks a new speed; otherwise goes back to Attack.
            if(fsm.LastState == HeadHunterBashDazed.i) {
                fsm.ChangeState(HeadHunterBashDazed.i);
            } else {
                fsm.ChangeState(HeadHunterBashAttack.i);
            }
            
        }
    }
}

public class HeadHunterBashGlobalDamage : FState<BaseCreature>
{
    public static HeadHunterBashGlobalDamage i = new HeadHunterBashGlobalDamage();

    /// <summary>
    /// As a global state this runs on contacts whatever the current state is.
    /// </summary>
    public void check( FSM<BaseCreature> fsm , HeadHunterBash _entity , Entity other)
    {
        if (other.factionID == (int)Faction.Player)
        {
            _entity.PlaySound("HHCollide", true);
            // A contact while already dazed does not restart the daze.
            if(fsm.CurrentState != HeadHunterBashDazed.i) {
                fsm.ChangeState(HeadHunterBashDazed.i);
            }
         }
    }

    public void doExecute(FSM<BaseCreature> fsm, HeadHunterBash entity) {
        if(entity.MostHated != null) {
            // A target that becomes untargetable while dazed sends the creature to ReturnHome.
            if(!entity.MostHated.GetEoSEntity().IsTargetable()) {
                if(fsm.CurrentState == HeadHunterBashDazed.i) {
                    fsm.ChangeState(HeadHunterReturnHome.i);
                }
                
            }
        }
    }

}

public class HeadHunterReturnHome : FState<BaseCreature>
{
    public static HeadHunterReturnHome i = new HeadHunterReturnHome();

    public void doEnter(FSM<BaseCreature> fsm, HeadHunterBash _entity) {
    }

    public void OnHateChange(FSM<BaseCreature> fsm, HeadHunterBash _entity, IAggroTarget oldTarget, IAggroTarget newTarget) {
        // Only a player target resumes the attack; other targets are ignored.
        if(newTarget != null && newTarget.GetEoSEntity().entityTypeID == (int)EntityType.Player) {
            fsm.ChangeState(HeadHunterBashAttack.i);
        }
    }

}
