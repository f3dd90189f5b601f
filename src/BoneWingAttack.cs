/*
 * State that steers a BoneWing toward the centre of its most-hated target, and falls back to
 * wandering when the target can no longer be resolved or hate is cleared. Horizontal acceleration
 * is a fixed ±30 toward the target, while vertical acceleration scales with the height gap.
 */
using UnityEngine;

public class BoneWingAttack : FState<BaseCreature>
{
    public new static BoneWingAttack i = new BoneWingAttack();

    public void doExecute(FSM<BaseCreature> fsm, BoneWing _entity)
    {
        if (_entity.MostHated == null)
        {
            return;
        }

        EoSEntity target = _entity.MostHated.GetEoSEntity();
        if(target == null)
        {
            // The hated target no longer resolves to an entity, so hate is cleared before
            // returning to the wander state.
            _entity.ClearHate(0);
            fsm.ChangeState(BoneWingWander.i);
            return;
        }

        var t = target.pos + target.size / 2;

        // Steering is only updated while the target is more than 10 units away horizontally;
        // inside that band the previous acceleration stays in effect. For example, a vertical gap
        // of 4 gives accel.y 20, and within 1 unit vertical motion is stopped.
        if (Mathf.Abs(t.x - _entity.scriptedEntity.pos.x) > 10f)
        {
            if (t.x > _entity.scriptedEntity.pos.x)
            {
                _entity.scriptedEntity.accel.x = 30;
            }
            else
            {
                _entity.scriptedEntity.accel.x = -30;
            }

            if (Mathf.Abs(t.y - _entity.scriptedEntity.pos.y) > 1)
            {
                _entity.scriptedEntity.accel.y = (t.y - _entity.scriptedEntity.pos.y) * 5;
            }
            else
            {
                _entity.scriptedEntity.vel.y = 0;
                _entity.scriptedEntity.accel.y = 0;
            }
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, BoneWing entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if(newTarget == null)
        {
            fsm.ChangeState(BoneWingWander.i);
        }
    }
}
