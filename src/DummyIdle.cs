/*
 * Idle state for DummyCreature. On entry it plays the idle animation and mirrors it horizontally
 * only when Facing is exactly "Left", so any other value, including "left", shows it unflipped.
 */
using UnityEngine;
using Lidgren.Network;

public class DummyIdle : FState<BaseCreature>
{
    public static DummyIdle i = new DummyIdle();

    public void doEnter(FSM<BaseCreature> fsm, DummyCreature entity)
    {
        entity.SetAnimation("idle");
        if(entity.Facing == "Left")
        {
            entity.scriptedEntity.currentAnim.flipX = true;
        }
        else
        {
            entity.scriptedEntity.currentAnim.flipX = false;
        }
    }
}
