/// <summary>
/// Wander state for the bear. Entering it applies a wander-only steering configuration with no
/// pursuit target, caps speed at 5 and plays Move. Gaining any hate target switches to the follow
/// state.
/// </summary>
public class ArtillaBearWonder : FState<BaseCreature>
{
	public static ArtillaBearWonder i = new ArtillaBearWonder();
	
	public void doEnter(FSM<BaseCreature> fsm, ArtillaBear entity) {
		fsm.agent.scriptedEntity.nav.SetConfiguration
		(
			new SteeringConfiguration
			{
				wanderRadius = 5f,
				wanderDistance = 1f,
				wanderJitter = 0.85f,
				wanderPower = 5f,
			}
		);
		fsm.agent.scriptedEntity.nav.maxSpeed = 5;
		entity.SetAnimation( "Move" );
	}
	
	public void OnHateChange( FSM<BaseCreature> fsm, ArtillaBear entity, IAggroTarget oldTarget, IAggroTarget newTarget )
	{
		if( newTarget != null ) 
		{
			fsm.ChangeState( ArtillaBearFollow.i );
		}
	}
}
