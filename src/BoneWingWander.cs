/*
 * Patrol state that pushes a BoneWing right on entry and flips its horizontal acceleration
 * whenever it drifts more than 50 units from startPos, which gives a back-and-forth sweep. Gaining
 * a hate target, or check seeing an entity of the target type, switches to BoneWingAttack.
 */
using UnityEngine;

public class BoneWingWander : FState<BaseCreature>
{
    public new static BoneWingWander i = new BoneWingWander();



    public void doEnter(FSM<BaseCreature> fsm, BoneWing _entity)
    {
        _entity.scriptedEntity.accel.x = 10;
    }

    public void doExecute(FSM<BaseCreature> fsm, BoneWing _entity)
    {
        // Acceleration is only flipped past the edges, so between them the bot keeps its last
        // direction. For example, startPos.x 100 and pos.x 151 set accel.x to -10.
        if (_entity.scriptedEntity.pos.x > _entity.startPos.x)
        {
            if (Mathf.Abs(_entity.scriptedEntity.pos.x - _entity.startPos.x) > 50)
            {
                _entity.scriptedEntity.accel.x = -10;
            }
        }

        if (_entity.scriptedEntity.pos.x < _entity.startPos.x)
        {
            if (Mathf.Abs(_entity.scriptedEntity.pos.x - _entity.startPos.x) > 50)
            {
                _entity.scriptedEntity.accel.x = 10;
            }
        }

    }

    public void OnHateChange(FSM<BaseCreature> fsm, BoneWing entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null)
            fsm.ChangeState(BoneWingAttack.i);
    }

    public void check(FSM<BaseCreature> fsm, BoneWing entity, Entity other)
    {
        if (other.entityTypeID == entity.TargetEntityTypeID)
        {

            // Adds hate before switching, so the attack state finds a MostHated target.
            entity.AddHate((IAggroTarget)other, 10);

            fsm.ChangeState(BoneWingAttack.i);
        }
    }
}
