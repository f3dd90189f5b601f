/// <summary>
/// Creates a pet. It builds the behaviour named by data.behaviour from the "Holopets" registry,
/// where the pet behaviours register themselves, then spawns a Holopet entity carrying the owner,
/// data and script.
/// </summary>
public class HolopetFactory
{
	Factory<string, ScriptedEntityBehaviour> factory;
	
	public HolopetFactory()
	{
		factory = new Factory<string, ScriptedEntityBehaviour>( "Holopets" );
	}
	
	public Holopet Create( HolopetData data, PlayerEntity owner, World world, float x, float y )
	{
		ScriptedEntityBehaviour script = null;
		
		this.factory.Create( data.behaviour, out script );
		
		var holopet = (Holopet)world.spawnEntity( EntityType.Holopet, x, y, new HolopetSettings{ owner = owner, data = data, script = script } );
		
		return holopet;
	}
}
