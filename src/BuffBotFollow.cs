/*
 * Post-activation state: steers toward the most-hated target, applies buffId to players within 20
 * units each time applyEffectTimer expires, and kills the bot when its lifetime expires.
 */
using UnityEngine;

public class BuffBotFollow : FState<BaseCreature>
{
    public new static BuffBotFollow i = new BuffBotFollow();



    public void doEnter(FSM<BaseCreature> fsm, BuffBot _entity)
    {
        _entity.scriptedEntity.useNaviator = false;

        _entity.scriptedEntity.maxVel = new Vector2(20, 20);
    }

    public void doExecute(FSM<BaseCreature> fsm, BuffBot _entity)
    {
        if(_entity.MostHated == null)
        {
            _entity.scriptedEntity.vel = Vector2.zero;
            _entity.scriptedEntity.accel = Vector2.zero;
        }
        else
        {
            // Normalised, so the pull is a constant 20 whatever the distance, unlike the flee
            // state's raw offset.
            _entity.scriptedEntity.accel = (_entity.MostHated.GetPosition() - _entity.scriptedEntity.pos).normalized * 20;
        }

        if (_entity.applyEffectTimer.expired())
        {
            _entity.applyEffectTimer.reset();

            // Fixed 50-slot buffer; the loop treats the first null slot as the end of the results,
            // so at most 50 entities are checked.
            Entity[] ent = new Entity[50];
            _entity.scriptedEntity.currentWorld.getEntitiesInRange(_entity.scriptedEntity.pos, 20, null, ref ent);

            for(int i = 0; i < ent.Length; i ++)
            {
                if (ent[i] == null)
                    break;

                if(ent[i].entityTypeID == (int)EntityType.Player)
                {
                    ((PlayerEntity)ent[i]).ApplyEffect(_entity.buffId, _entity.scriptedEntity);
                }
            }

        }

        if (_entity.lifeTime.expired())
        {
            _entity.scriptedEntity.kill();
        }
    }
}
