/*
 * A shared FSM state for conversation creatures: entering it resets the creature's wall-grind
 * time, and its update and hate-change handlers do nothing.
 */
using UnityEngine;

/// <summary>
/// Conversation creature wander.
/// </summary>

public class ConversationCreatureWander : FState<BaseCreature>
{
	private const float MAX_WALL_TIME = 2.0f;

	public static ConversationCreatureWander i = new ConversationCreatureWander();

    public void doEnter(FSM<BaseCreature> fsm, ConversationGround _entity)
    {
        _entity.wallGrindTime = 0.0f;
    }
    public void doExecute(FSM<BaseCreature> fsm, ConversationGround _entity)
    {
    }

    public void OnHateChange(FSM<BaseCreature> fsm, ConversationGround _entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        return;
    }
}
