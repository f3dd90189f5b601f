/*
 * Reads a holopet definition from JSON: sprite path, animations, frame grid, collider size, player
 * attributes and action guid. colliderSize defaults to one by one when missing. itemDefine links
 * the items to HolopetDefine. The tooltip adds each non-zero attribute.
 */
using UnityEngine;
using LitJson;
[FactoryAttribute( "Tangibles", "holopet" )]
public class HolopetData : TangibleData
{
	public string sprite; //path to texture to use
	public AnimationInfo[] animations;
	public Vector2 animFrames;
	
	public Vector2 colliderSize;
	
	public PlayerAttributes attributes;
	
	public string actionGUID;
	
	public HolopetData( JsonData json ) : base( json )
	{
		TangibleData.getString( rootJson, "actionGUID", out actionGUID );
		
		TangibleData.getAnimations( rootJson, "animations", out animations );
		
		TangibleData.getString( rootJson, "sprite", out sprite );
		
		TangibleData.getVector2( rootJson, "animFrames", out animFrames );
		
		TangibleData.getPlayerAttributes( rootJson, "attributes", out attributes );
		
		if ( ! TangibleData.getVector2( rootJson, "colliderSize", out colliderSize ) )
			colliderSize = Vector2.one;
		
		itemDefine = "HolopetDefine";
	}
	
	protected override ElementLayout _GetToolTip( Item item, bool addIcon )
	{
		var layout = base._GetToolTip( item, addIcon );
		var hData = item.getTangibleData() as HolopetData;
		var attributes = hData.attributes;
		
		// Walks attribute indices 0 to 48 and lists only non-zero values.
		for ( var i = 0; i < 49; i++ )
		{
			var attr = (PlayerAttribute)i;
			
			if ( attributes[ attr ] != 0 )
				layout.AddAttribute( PlayerAttributes.attributeName[ i ] + string.Empty, attributes.Get( attr ) );
		}
		
		return layout;
	}
}
