/// <summary>
/// FSM state for FineousQuest4 creatures. Entering clears willerFollow, shows the idle animation
/// and sets wide, faster wandering with a max speed of 2. check switches the machine to
/// WillerFollow.i when another entity matches TargetEntityTypeID.
/// </summary>
public class FineousAttack : FState<BaseCreature> {
	
	public FineousAttack () {}
	public static FineousAttack 					i = new FineousAttack();
		
	public void doEnter(FSM<BaseCreature> fsm, FineousQuest4 entity)
	{		
		entity.willerFollow							= false;
		entity.SetAnimation (FineousNames.Quest4IdleAnim);								
		fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration{wanderRadius = 15, wanderDistance = 0.5f, wanderJitter = 0.15f, wanderPower = 1.5f});
		fsm.agent.scriptedEntity.nav.maxSpeed		= 2;
	}
	
	public void check (FSM<BaseCreature> fsm, FineousQuest4 entity, Entity other)
	{
		if (other.entityTypeID == entity.TargetEntityTypeID)
			fsm.ChangeState(WillerFollow.i);
	}
	
	

}
