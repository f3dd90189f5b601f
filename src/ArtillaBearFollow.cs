/*
 * Steers an ArtillaBear toward its most-hated target while it is in the follow state. Entering the
 * state sets the Move animation, aims pursuit at the target and raises max speed to 8. Each
 * execute step re-aims with a horizontal offset. When no hate target is left, the state switches
 * to wander. The steering configuration is one static object, so every bear in this state writes
 * to the same instance.
 */
using UnityEngine;

public class ArtillaBearFollow : FState<BaseCreature>
{
	public static ArtillaBearFollow i = new ArtillaBearFollow();

	private static SteeringConfiguration steeringConfig = new SteeringConfiguration{
		pursuitPower = 8f,
		wanderRadius = 5f,
		wanderDistance = 1f,
		wanderJitter = 0.85f,
		wanderPower = 5f,
	};

	public void doEnter(FSM<BaseCreature> fsm, ArtillaBear entity) {
    	entity.SetAnimation( "Move" );

		UpdatePursuit( fsm, entity.MostHated );

		fsm.agent.scriptedEntity.nav.maxSpeed = 8f;
	}
	
	public void OnHateChange( FSM<BaseCreature> fsm, ArtillaBear entity, IAggroTarget oldTarget, IAggroTarget newTarget )
	{
		if( newTarget != null ) 
		{
			UpdatePursuit( fsm, newTarget );
		}
		else 
		{
			fsm.ChangeState( ArtillaBearWonder.i );
		}
	}
	
	public void doExecute(FSM<BaseCreature> fsm, ArtillaBear entity) {
		if( entity.MostHated is EoSEntity )
		{
			EoSEntity e = (EoSEntity)entity.MostHated;
			steeringConfig.pursuitNav = e.nav;
			
			// The sign of the x difference picks the side. Example: a bear at x 10 and a target at
			// x 4 give Sign(6) = 1, so the offset is +5 and the bear holds to the target's right.
			steeringConfig.pursuitOffset.x = Mathf.Sign( entity.scriptedEntity.pos.x - e.pos.x ) * 5f;
			
			fsm.agent.scriptedEntity.nav.SetConfiguration( steeringConfig );
		}
	}
	
	private void UpdatePursuit( FSM<BaseCreature> fsm, IAggroTarget target ) 
	{
		if( target is EoSEntity ) 
		{
			EoSEntity e = (EoSEntity)target;
			steeringConfig.pursuitNav = e.nav;
			fsm.agent.scriptedEntity.nav.SetConfiguration( steeringConfig );
		}
	}
}
