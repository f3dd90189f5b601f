/*
 * For 10 seconds after activation, the pet leaves its owner to ram a hostile creature taken from
 * the owner's nearby entities. It drops targets more than 10 units from the owner. On the server,
 * within 1.5 units, it knocks the target back and picks a new one. Once the timer expires it
 * returns to following.
 */
using UnityEngine;
[FactoryAttribute( "Holopets", "Knockback" )]
public class HolopetKnockback : ScriptedEntityBehaviour
{
	Holopet pet;
	Creature currentTarget;
	Timer activeTimer = new Timer( 10 );
	
	public override void init()
	{
		pet = (Holopet)scriptedEntity;
		// Caps the pet's velocity at 10 on each axis.
		pet.maxVel.x = 10;
		pet.maxVel.y = 10;
	}
	
	public override void update()
	{
		if ( activeTimer.expired() )
		{
			pet.AutoMove = true;
			pet.vel = Vector2.zero;
			currentTarget = null;
			return;
		}
		
		if ( currentTarget == null )
		{
			// The loop does not break, so the last qualifying entity in the list becomes the
			// target.
			for ( var i = 0; i < this.pet.owner.nearEntities.Length; i++ )
			{
				if ( this.pet.owner.nearEntities[ i ] == null )
					break;
				
				if ( this.pet.owner.nearEntities[ i ]._killed || this.pet.owner.nearEntities[ i ].health == 0 )
					continue;
				
				if ( this.pet.owner.nearEntities[ i ].factionID == this.pet.owner.factionID )
					continue;
				
				if ( this.pet.owner.nearEntities[ i ].entityTypeID != EntityType.Creature )
					continue;
				
				currentTarget = (Creature)this.pet.owner.nearEntities[ i ];
			}
		}
		
		if ( currentTarget != null )
		{
			if ( Vector2.Distance( currentTarget.pos, pet.owner.pos ) > 10 )
			{
				currentTarget = null;
				return;
			}
			
			pet.AutoMove = false;
			// Velocity is the gap scaled by 100.
			pet.vel = ( currentTarget.pos - pet.pos ) * 100;
			
			if ( ! gc.net.IsClient && Vector2.Distance( currentTarget.pos, pet.pos ) < 1.5f )
			{
				// Positive y points down, so a downward hit on a standing target is reversed into
				// an upward push.
				var impact = pet.vel * 100;
				
				if ( currentTarget.standing && impact.y > 0 )
					impact.y *= -1;
				
				currentTarget.Knockback( 0.75f, impact );
				currentTarget = null;
			}
		}
		else
		{
			this.pet.AutoMove = true;
			this.pet.vel = Vector2.zero;
		}
	}
	
	public override void OnActivated( PlayerEntity activator )
	{
		activeTimer.reset();
	}
}
