/*
 * Tangible data for a tile item. It reads the terrain layer from JSON, forces the item behaviour,
 * and defaults the collect particle when that key is absent.
 */
using LitJson;
using UnityEngine;

[Factory("Tangibles","tile" )]
public class TileData : ToolData {

    public TerrainType tileType;
    public string tileParticle;

    public TileData( JsonData json ) : base( json ) {
        TangibleData.getEnum<TerrainType>( json , "layer", out this.tileType );
        this.behaviour = "item";
        if( !TangibleData.getString( json , "collectParticle" , out this.tileParticle ) ) {
            this.tileParticle = "droneBlurb";
        }

    }

}
