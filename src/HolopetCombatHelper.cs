/// <summary>
/// While the owner, a player holding a ComponentBasedTool, holds the left trigger, the pet fires a
/// laser. The beam aims toward the target position, limited to the configured range. It snaps to
/// the first hostile creature found along the owner's muzzle ray and is cut short by terrain. Every
/// 0.2 seconds, on the owner's own machine only, creatures along the beam take damage.
/// </summary>
[FactoryAttribute( "Holopets", "CombatHelper" )]
public class HolopetCombatHelper : ScriptedEntityBehaviour
{
	Holopet pet;
	Laser laser;
	Timer attackTimer = new Timer( 0.2 );
	
	public override void init()
	{
		pet = (Holopet)scriptedEntity;
	}
	
	public override void update()
	{
		// Hides the beam at the start of every update, so it only shows on frames that reach the
		// end.
		if ( laser != null )
			laser.SetVisible( false );
	
		if ( pet.EOSWorld == null || ! pet.owner.LeftTriggerDown )
			return;
		
		if ( pet.owner.entityTypeID != EntityType.Player )
			return;
		
		var activeTool = ((PlayerEntity)pet.owner).Container.getActiveTool();
		
		if ( activeTool == null || ! ( activeTool is ComponentBasedTool ) )
			return;
		
		var targetPos = pet.owner.GetTargetPosition();
		
		// A zero target position is treated as having no target.
		if ( targetPos.x == 0 && targetPos.y == 0 )
			return;
		
		var range = pet.holopetData.GetCustomFloat( "range" );
		
		var damage = pet.holopetData.GetCustomInt( "damage" );
		
		var targetVector = targetPos - pet.pos;
		
		// Clamps the end point to the range: with range 10 it lies 10 units from the pet toward
		// the target.
		targetPos = pet.pos + targetVector.normalized * range;

		var origin = pet.owner.GetMuzzlePosition();
		var forward = pet.owner.GetMuzzleForward();
		var vector = forward * range;
		
		Entity[] nearTarget = new Entity[ 10 ];
		
		// The owner's muzzle ray picks the target, and the first living hostile creature ends the
		// search.
		pet.EOSWorld.raycastEntities( origin.x, origin.y, vector.x, vector.y, null, ref nearTarget );
		
		for ( var i = 0; i < nearTarget.Length; i++ )
		{
			if ( nearTarget[ i ] == null )
				break;
			
			if ( nearTarget[ i ]._killed || nearTarget[ i ].health == 0 )
				continue;
			
			if ( nearTarget[ i ].factionID == pet.owner.factionID )
				continue;
			
			if ( nearTarget[ i ].entityTypeID != EntityType.Creature )
				continue;
			
			targetPos = nearTarget[ i ].pos;
			targetVector = targetPos - pet.pos;
			break;
		}
		
		float t;
		Point collisionPoint;
		
		// Check for collision
		if ( pet.EOSWorld.collisionMap.raycastTest( pet.pos.x, pet.pos.y, targetVector.x, targetVector.y, true, pet.EOSWorld.IsLaserWeaponBlocked, out t, out collisionPoint ) )
		{
			// Shortens the beam to length t from the terrain raycast.
			targetVector = ( targetPos - pet.pos ).normalized * t;
			targetPos = pet.pos + targetVector;
		}
		
		// Damage is dealt only on the local owner's machine and is rate-limited by attackTimer.
		if ( attackTimer.expired() && pet.owner == EGame.i.getLocalPlayer() )
		{
			attackTimer.reset();
			pet.EOSWorld.raycastEntities( pet.pos.x, pet.pos.y, targetVector.x, targetVector.y, null, ref nearTarget );
		
			for ( var i = 0; i < nearTarget.Length; i++ )
			{
				if ( nearTarget[ i ] == null )
					break;
				
				if ( nearTarget[ i ]._killed || nearTarget[ i ].health == 0 )
					continue;
				
				if ( nearTarget[ i ].factionID == pet.owner.factionID )
					continue;
				
				if ( nearTarget[ i ].entityTypeID != EntityType.Creature )
					continue;
				
				((Creature)nearTarget[ i ]).receiveDamage( DamageType.Kinetic, damage, pet.owner );
			}
		}
		
		// The laser is created on the first firing frame and shown from the next one.
		if ( laser == null )
		{
			laser = pet.EOSWorld.laserManager.AddLaser( EGame.i.getDatabase().getTangible<LaserData>( "26b146e8-5b74-4a4c-a319-a1a1d9ea03ee" ) );
		}
		else
		{
			// Only the beam's end gets a half-unit offset on both axes.
			laser.SetPosition( pet.pos.x, pet.pos.y, targetPos.x + 0.5f, targetPos.y + 0.5f );
			laser.SetVisible( true );
		}		
	}
	
	/// <summary>
	/// Removes the laser with the pet so that it does not stay in the laser manager.
	/// </summary>
	public override void onKill()
	{
		if ( laser != null )
			Laser.Remove( laser );
	}
}
