/// <summary>
/// Forwards activation to the owner's pet script and fails when there is no pet or script.
/// </summary>
[FactoryAttribute( "Actions", "HolopetAction" )]
public class HolopetAction : Action
{
	public override bool OnActivate()
	{
		var pet = owner.Container.GetPet();
		
		if ( pet == null || pet.script == null )
			return false;
		
		pet.script.OnActivated( owner );
		return true;
	}
}
