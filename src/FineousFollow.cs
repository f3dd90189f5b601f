/*
 * Keeps a FineousQuest4 creature beside a player. Entering the state, each execute tick and every
 * hate change all run FindTarget. FindTarget first claims an owner from the aggro list, then on
 * later calls eases the creature toward a point beside that owner.
 */
using UnityEngine;

public class FineousFollow : FState<BaseCreature> {
	
	public FineousFollow () {}
	public static FineousFollow 					i = new FineousFollow();
		
	public void doEnter(FSM<BaseCreature> fsm, FineousQuest4 entity)
	{		
		FindTarget(entity);
	} 
	
	public void doExecute (FSM<BaseCreature> fsm, FineousQuest4 entity)
	{
		FindTarget(entity);
	}
	
	public void OnHateChange (FSM<BaseCreature> fsm, FineousQuest4 _entity, IAggroTarget oldTarget, IAggroTarget newTarget){
		FindTarget(_entity);
		}
	
	public void FindTarget(FineousQuest4 entity){
		
		if (entity.hasOwner == false){
			entity._aggroTargets							= entity.GetAggroTargets();
			// There is no break, so when several player targets are present, the last one in the
			// list becomes the owner; nothing in this state clears hasOwner afterwards.
			foreach (AggroTarget target in entity._aggroTargets){
		    	if (target.target == null) continue;
				PlayerEntity creat = target.target as PlayerEntity;
				if (target.target.GetFactionID()==Faction.Player && creat != null){				
					entity.playerOwner						= (PlayerEntity) target.target;	
					entity.hasOwner							= true;
			 }
			}
		}else{
			Vector2 _pos				= entity.playerOwner.pos;
			_pos.y						-= 3.0f;
			float x						= _pos.x;
			float temp;
			
			if (entity.playerOwner.Flipped == true){
				temp					= 3.5f; 
				}else{
					temp				= -3.0f;
				}
		
			// The target point is 3 units off the owner's y, and 3.5 added to x when the owner is
			// flipped, 3.0 subtracted otherwise.
			_pos.x						= x+temp;								
			entity.scriptedEntity.currentAnim.flipX		= !entity.playerOwner.Flipped;						
			// Lerp by deltaTime*3 closes a share of the gap on each call, about 5 percent at 60
			// frames per second, so the creature trails smoothly.
			entity.scriptedEntity.pos				= Vector2.Lerp (entity.scriptedEntity.pos, _pos, Time.deltaTime * 3);	
		}
	}
}
