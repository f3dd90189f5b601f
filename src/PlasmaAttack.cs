/*
 * Attack state for a plasma tree: it spawns a burst through CreateCreature, then cools down. One
 * shared instance serves every creature, so all counters and timers live on the PlasmaTree passed
 * in.
 */
using Lidgren.Network;
using UnityEngine;

public class PlasmaAttack : FState<BaseCreature>
{
    #region Singleton

    public static PlasmaAttack i = new PlasmaAttack();

    #endregion

    #region Members
    Vector2 muzzleForward = -Vector2.up;

    public void doEnter(FSM<BaseCreature> fsm, PlasmaTree Tree)
    {
        Tree.SetAnimation("PlasmaAttack");
        Tree.PlayLoop( "HGP_PlasmaIdle" );
    }

    public void doExecute(FSM<BaseCreature> fsm, PlasmaTree Tree)
    {
        // Spawns at most one per fireTimer expiry, only after the cooldown has run out and while
        // the burst is unfinished. With orbNumberCheck 3, the third spawn ends the burst.
        if (Tree.plasmaCoolDown.expired() && Tree.orbNumber < Tree.orbNumberCheck && Tree.fireTimer.expired())
        {
            Tree.fireTimer.reset();
            Tree.CreateCreature();
            Tree.orbNumber += 1;
        }

        // Ending a burst restarts the cooldown and the counter. The creature returns to idle only
        // if nothing is hated.
        if (Tree.orbNumber >= Tree.orbNumberCheck) {
            Tree.plasmaCoolDown.reset();
            Tree.orbNumber = 0;
            if( Tree.MostHated == null )
                fsm.ChangeState(PlasmaIdle.i);
        }
    }

    /// <summary>
    /// Losing the target while the cooldown is running drops back to idle at once. If the cooldown
    /// has already run out, the state carries on.
    /// </summary>
    public void OnHateChange(FSM<BaseCreature> fsm, PlasmaTree Tree, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (!Tree.plasmaCoolDown.expired() && newTarget == null)
        {
            fsm.ChangeState(PlasmaIdle.i);
        }
    }

    

    #endregion
}
