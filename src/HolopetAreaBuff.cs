/// <summary>
/// Every 15 seconds, applies the effect named by the pet's effectGuid to each living player within
/// effectRange of the pet, on the owner's behalf. An empty guid skips the pulse, and a zero range
/// falls back to 20.
/// </summary>
[FactoryAttribute( "Holopets", "AreaBuff" )]
public class HolopetAreaBuff : ScriptedEntityBehaviour
{
	Holopet pet;
	Timer effectTimer = new Timer( 15 );
	Entity[] nearPlayers;
	
	public override void init()
	{
		pet = (Holopet)scriptedEntity;
		// The results buffer holds 25 entries and is read up to the first null.
		nearPlayers = new Entity[ 25 ];
	}
	
	public override void update()
	{
		if ( ! effectTimer.expired() )
			return;
		
		effectTimer.reset();
		
		var effectGuid = pet.holopetData.GetCustomString( "effectGuid" );
		
		if ( effectGuid == string.Empty )
			return;
		
		var range = pet.holopetData.GetCustomInt( "effectRange" );
		
		if ( range == 0 )
			range = 20;
		
		pet.currentWorld.getEntitiesInRange( pet.pos, range, null, ref nearPlayers );
		
		for ( var i = 0; i < nearPlayers.Length; i++ )
		{
			if ( nearPlayers[ i ] == null )
				break;
			
			if ( nearPlayers[ i ].entityTypeID != EntityType.Player )
				continue;
			
			// Dead or zero-health players are skipped.
			if ( nearPlayers[ i ]._killed || nearPlayers[ i ].health == 0 )
				continue;
			
			((PlayerEntity)nearPlayers[ i ]).ApplyEffect( effectGuid, pet.owner );
		}
	}
}
