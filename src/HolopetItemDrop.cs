/// <summary>
/// On the server only, spawns one charge of the dropGuid item at the pet every dropTimerTime
/// seconds, or every 300 when that is zero. The first drop is 10 seconds in. An empty guid rechecks
/// after 300 seconds.
/// </summary>
[FactoryAttribute( "Holopets", "ItemDrop" )]
public class HolopetItemDrop : ScriptedEntityBehaviour
{
	Holopet pet;
	Timer dropTimer = new Timer( 10 );
	
	public override void init()
	{
		pet = (Holopet)scriptedEntity;
	}
	
	public override void update()
	{
		if ( gc.net.IsClient )
			return;
			
		if ( ! dropTimer.expired() )
			return;
		
		var dropGuid = pet.holopetData.GetCustomString( "dropGuid" );
		
		if ( dropGuid == string.Empty )
		{
			dropTimer.set( 300 );
			return;
		}
		
		var dropTimerTime = pet.holopetData.GetCustomInt( "dropTimerTime" );
		
		if ( dropTimerTime == 0 )
			dropTimerTime = 300;
		
		dropTimer.set( dropTimerTime );
		
		WorldItem.CreateWorldItem( pet.pos.x, pet.pos.y, pet.currentWorld, new Item{ TangibleGUID = dropGuid, Charges = 1 } );
	}
}
