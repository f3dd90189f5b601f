/*
 * Tool component that lowers the owner's ReloadRateModifier attribute by the component rank while
 * equipped and restores it on unequip.
 */
using UnityEngine;

[SingletonSet( "ToolComponents", "AutomatedReload" )]
public class AutomatedReload : ToolComponent
{
	public override string[] BlackList 
    { 
      get
      {
        return new string[0];
      }
    }
	
	public override string GetName( int rank )
	{
		return "Automated Reload";
	}
	
	public override string GetDescription( int rank )
	{
		// The text uses the raw rank. Rank 30 shows 40% and rank 10 shows 13%, even though
		// equipping applies at least 30.
		return "Increases the reloadrate of the tool by " + (int)(rank * 1.35f) + "%";
	}
	
	public override void OnUnequipped( ToolComponentData data )
	{
		float rank;
		// Ranks below 30 are raised to 30 here and in OnEquipped, so the set subtracted matches
		// the one added as long as the rank is unchanged.
		if( data.rank < 30f )
		{
			rank = 30;
		}
		else
		{
			rank = data.rank;
		}
		PlayerEntity pe = (PlayerEntity)data.owner;
		PlayerAttributes pa = new PlayerAttributes();
		
		//Sets Attributes
		pa[ PlayerAttribute.ReloadRateModifier ] = -rank;
		
		pe.Stats.attributes.Subtract( pa );
		
		base.OnUnequipped( data );
	}
	
	public override void OnEquipped( ToolComponentData data )
	{
		float rank;
		if( data.rank < 30f )
		{
			rank = 30;
		}
		else
		{
			rank = data.rank;
		}
		PlayerEntity pe = (PlayerEntity)data.owner;
		PlayerAttributes pa = new PlayerAttributes();
		
		//Sets Attributes
		pa[ PlayerAttribute.ReloadRateModifier ] = -rank;

		pe.Stats.attributes.Add( pa );
		
		base.OnEquipped( data );
	}
}
