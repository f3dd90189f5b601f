/*
 * Lets the pet fetch a dropped item for its owner, as a small state machine. Activation while
 * wandering starts a search for a WorldItem within 3 units of the owner's target position. The pet
 * then flies to it at speed 15 under a 5-second limit. Next it carries the item one unit above
 * itself to the owner's centre, then returns to following.
 */
using UnityEngine;
[FactoryAttribute( "Holopets", "GatherItems" )]
public class HolopetGatherItems : ScriptedEntityBehaviour
{
	private enum DelegateThing
	{
		Wander,
		GetItem,
		MoveToItem,
		MoveToOwner
	}
	
	Holopet pet;
	DelegateThing currentState;
	Entity[] nearItems;
	WorldItem pickingUp;
	Timer failsafeTimer = new Timer( 5 );
	
	public override void init()
	{
		this.pet = (Holopet)scriptedEntity;
		this.currentState = DelegateThing.Wander;
		this.nearItems = new Entity[ 25 ];
	}

	public override void update()
	{
		switch ( currentState )
		{
			case DelegateThing.Wander:
				// Hands movement back to Holopet's follow logic.
				this.pet.AutoMove = true;
				this.pet.ignoreTerrain = true;
				this.pet.vel = Vector2.zero;
				break;
			case DelegateThing.GetItem:
				this.pet.currentWorld.getEntitiesInRange( this.pet.owner.GetTargetPosition(), 3, null, ref nearItems );
				
				for ( var i = 0; i < nearItems.Length; i++ )
				{
					if ( nearItems[ i ] == null )
						break;
					
					if ( nearItems[ i ].entityTypeID == EntityType.WorldItem )
					{
						pickingUp = (WorldItem)nearItems[ i ];
						break;
					}
				}
				
				// Restarts the 5-second limit that MoveToItem checks.
				failsafeTimer.reset();
				
				if ( pickingUp != null )
					this.currentState = DelegateThing.MoveToItem;
				else
					this.currentState = DelegateThing.Wander;
				break;
			case DelegateThing.MoveToItem:
				// Gives up when the item is gone, sets ignoreTerrain, or the pet has spent 5
				// seconds flying toward it.
				if ( this.pickingUp == null || this.pickingUp._killed || this.pickingUp.ignoreTerrain || this.failsafeTimer.expired() )
				{
					this.currentState = DelegateThing.Wander;
				}
				else
				{
					this.pet.AutoMove = false;
					this.pet.ignoreTerrain = true;
					this.pet.vel = ( this.pickingUp.pos - this.pet.pos ).normalized * 15;
				
					// Within 1 unit the pet counts as having grabbed the item.
					if ( Vector2.Distance( this.pet.pos, this.pickingUp.pos ) < 1 )
						this.currentState = DelegateThing.MoveToOwner;
				}
				break;
			case DelegateThing.MoveToOwner:
				if ( this.pickingUp == null || this.pickingUp._killed || this.pickingUp.ignoreTerrain )
				{
					this.currentState = DelegateThing.Wander;
				}
				else
				{
					// Aims for the owner's centre, its position plus half its size.
					if ( Vector2.Distance( this.pet.pos, this.pet.owner.pos + ( this.pet.owner.size / 2 ) ) < 1 )
					{
						this.currentState = DelegateThing.Wander;
					}
					else
					{
						this.pet.ignoreTerrain = true;
						this.pet.vel = ( this.pet.owner.pos + ( this.pet.owner.size / 2 ) - this.pet.pos ).normalized * 15;
						// Drags the item along one unit above the pet; this leg has no time limit.
						this.pickingUp.pos = this.pet.pos + new Vector2( 0, -1 );
					}
				}
				break;
		}
	}
	
	public override void OnActivated( PlayerEntity activator )
	{
		// Activation is ignored unless the pet is idle.
		if ( this.currentState == DelegateThing.Wander )
			this.currentState = DelegateThing.GetItem;
	}
}
