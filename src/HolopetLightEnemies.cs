/*
 * After activation, the pet seeks the healthiest living hostile creature within 30 units of the
 * owner's target position and at least 10 units from the pet. It flies to a point 2 units beside
 * that creature's centre and, once within 5 units, flashes a point light there. When the target
 * dies or 5 seconds pass, it returns to wandering, which removes the light.
 */
using UnityEngine;
[FactoryAttribute( "Holopets", "LightEnemies" )]
public class HolopetLightEnemies : ScriptedEntityBehaviour
{
	private enum DelegateThing
	{
		Wander,
		GetItem,
		MoveToItem
	}
	
	Holopet pet;
	DelegateThing currentState;
	Entity[] nearTargets;
	Creature currentTarget;
	DynamicPointLight light;
	Timer failsafeTimer = new Timer( 5 );
	
	public override void init()
	{
		this.pet = (Holopet)scriptedEntity;
		this.currentState = DelegateThing.Wander;
		this.nearTargets = new Entity[ 50 ];
	}

	public override void update()
	{
		switch ( currentState )
		{
			case DelegateThing.Wander:
				this.pet.AutoMove = true;
				this.pet.ignoreTerrain = true;
				this.pet.vel = Vector2.zero;
				
				if ( this.light != null )
				{
					this.pet.EOSWorld.nLighting.RemoveLightSource( this.light );
					this.light = null;
				}
				break;
			case DelegateThing.GetItem:
				// While no target is set the state stays GetItem, so this scan repeats every
				// update.
				this.pet.currentWorld.getEntitiesInRange( this.pet.owner.GetTargetPosition(), 30, null, ref nearTargets );
				var targetHealth = 0;
				
				for ( var i = 0; i < nearTargets.Length; i++ )
				{
					if ( nearTargets[ i ] == null )
						break;
					
					if ( nearTargets[ i ]._killed || nearTargets[ i ].health == 0 )
						continue;
					
					if ( nearTargets[ i ].entityTypeID != EntityType.Creature )
						continue;
					
					if ( nearTargets[ i ].factionID == this.pet.owner.factionID )
						continue;
					
					if ( Vector2.Distance( nearTargets[ i ].pos, this.pet.pos ) < 10 )
						continue;
					
					// Keeps the highest health seen; starting from 0, ties keep the earlier
					// creature.
					if ( nearTargets[ i ].health > targetHealth )
					{
						targetHealth = nearTargets[ i ].health;
						currentTarget = (Creature)nearTargets[ i ];
					}
				}
				
				failsafeTimer.reset();
				
				if ( currentTarget != null )
					this.currentState = DelegateThing.MoveToItem;
				break;
			case DelegateThing.MoveToItem:
				if ( this.currentTarget == null || this.currentTarget._killed || this.failsafeTimer.expired() )
				{
					this.currentState = DelegateThing.Wander;
				}
				else
				{
					this.pet.AutoMove = false;
					this.pet.ignoreTerrain = true;
					var pos = this.currentTarget.pos + ( this.currentTarget.size / 2 );
					
					// Picks the side by the target's flipX: 2 units right when flipped, 2 units
					// left otherwise.
					if ( this.currentTarget.currentAnim.flipX )
						pos.x += 2;
					else
						pos.x -= 2;
					
					this.pet.vel = ( pos - this.pet.pos ).normalized * 10;
				
					if ( Vector2.Distance( this.pet.pos, pos ) < 5 )
					{
						if ( this.light == null )
							this.light = this.pet.EOSWorld.nLighting.CreatePointLight( this.pet.pos, 5, 1f );
						else
						{
							this.light.Position = this.pet.pos;
							
							// PingPong of time times 10 over 0 to 1 repeats every 0.2 seconds and
							// is above 0.7 for 30% of it, giving short flashes.
							if ( Mathf.PingPong( (float)gc.system.Time * 10, 1 ) > 0.7 )
								this.light.brightness = 1;
							else
								this.light.brightness = 0;
						}
					}
				}
				break;
		}		
	}
	
	public override void OnActivated( PlayerEntity activator )
	{
		if ( this.currentState == DelegateThing.Wander )
			this.currentState = DelegateThing.GetItem;
	}
}
