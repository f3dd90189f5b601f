/*
 * Kit definition read from JSON, holding an action guid, player attribute bonuses and a station
 * requirement. Its tooltip lists the non-zero attributes and any requirement other than the
 * default.
 */
using UnityEngine;
using LitJson;

[Factory("Tangibles", "kit")]
public class KitData : TangibleData
{
	public string actionGUID;
	public PlayerAttributes attributes;
	
	public string stationRequirementProperties;
	
	
	public KitData(JsonData data) : base(data)
	{
		getString(data,"action", out actionGUID);
		getPlayerAttributes(data,"attributes", out attributes);
		
		// A missing station_requirement_properties key becomes "Stock", which the tooltip treats
		// as no requirement.
		if( !getString( data, "station_requirement_properties", out stationRequirementProperties ) )
		{
			stationRequirementProperties = "Stock";
		}
		
		itemDefine = "KitDefine";
	}

	protected override ElementLayout _GetToolTip( Item item, bool addIcon )
	{
		ElementLayout el = base._GetToolTip(item, addIcon);
		KitData data = item.getTangibleData() as KitData;
		PlayerAttributes attrs = data.attributes;

		// Attributes are taken from the item's own KitData at indices 0 through 48, and zero
		// values are left out.
		for (int i = 0; i < 49; i++)
		{
			PlayerAttribute index = (PlayerAttribute)((byte)i);
			if (attrs[index] != 0f)
			{
				el.AddAttribute(PlayerAttributes.attributeName[i], attrs.Get(index), null);
			}
		}

		if( stationRequirementProperties != "Stock" )
		{
			el.AddLineBreak();
			el.AddParagraph( "Station Requirement Properties: " + stationRequirementProperties + " Required", "Requirement" );
		}
		
		return el;
	}
}
