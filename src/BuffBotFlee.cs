/*
 * Pre-activation state for BuffBot. It accelerates away from the most-hated target, or stops when
 * there is none. On any axis where the bot is outside the world bounds, a push of 100 back inside
 * replaces that component. Speed is capped at 9.8 per axis.
 */
using UnityEngine;

public class BuffBotFlee : FState<BaseCreature>
{
    public new static BuffBotFlee i = new BuffBotFlee();



    public void doEnter(FSM<BaseCreature> fsm, BuffBot _entity)
    {
        _entity.scriptedEntity.useNaviator = false;

        _entity.scriptedEntity.maxVel = new Vector2(9.8f, 9.8f);
    }

    public void doExecute(FSM<BaseCreature> fsm, BuffBot _entity)
    {
        if (_entity.MostHated == null)
        {
            _entity.scriptedEntity.vel = Vector2.zero;
            _entity.scriptedEntity.accel = Vector2.zero;
        }
        else
        {
            // Uses the raw offset, so the push grows with distance; for example, a target 5 units
            // away gives acceleration of magnitude 5.
            _entity.scriptedEntity.accel = _entity.scriptedEntity.pos - _entity.MostHated.GetPosition();
        }

        if (_entity.scriptedEntity.pos.x < 0)
        {
            _entity.scriptedEntity.accel.x = 100;
        }

        if (_entity.scriptedEntity.pos.x > _entity.scriptedEntity.currentWorld.width)
        {
            _entity.scriptedEntity.accel.x = -100;
        }

        if (_entity.scriptedEntity.pos.y < 0)
        {
            _entity.scriptedEntity.accel.y = 100;
        }

        if (_entity.scriptedEntity.pos.y > _entity.scriptedEntity.currentWorld.height)
        {
            _entity.scriptedEntity.accel.y = -100;
        }
    }
}
