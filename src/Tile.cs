/*
 * A per-cell tile value holding foreground and background terrain plus flags. It answers collision
 * and light-blocking queries from those terrain types. The masked collision check lets selected
 * placeable layers count as solid before it falls back to the plain rule.
 */
using UnityEngine;

public struct Tile : CollisionData {
    public TileState state;
    public TerrainType foreground;
    public TerrainType background;
    public bool disabled;
    public bool dirty;

    /// <summary>
    /// Copies every field except dirty, so the target keeps its own dirty flag.
    /// </summary>
    public void CopyTo ( ref Tile target ) {
        target.state = this.state;
        target.foreground = this.foreground;
        target.background = this.background;
        target.disabled = disabled;
    }
        

    /// <summary>
    /// Returns solid (1) only for a non-disabled foreground that is not empty, blend, formation,
    /// trigger or either placeable collide type.
    /// </summary>
    public int GetCollisionData () {
        if ( this.disabled ) {
            return 0;
        }
        if ( this.foreground == TerrainType.PlaceableCollideA ) {
            return 0;
        }
        if( this.foreground == TerrainType.PlaceableCollideB ) {
            return 0;
        }
        if( this.foreground == TerrainType.Formation ) {
            return 0;
        }
		
		if( this.foreground == TerrainType.PlaceableTrigger ) {
            return 0;
        }
		
        return this.foreground != TerrainType.Empty && this.foreground != TerrainType.PlaceableBlend ? 1 : 0;
    }

    /// <summary>
    /// For example, a mask with only A and a PlaceableCollideB foreground skip both checks, and the
    /// plain rule returns 0.
    /// </summary>
    public int GetCollisionData ( CollisionType placeableMask ) {
        if ( this.disabled ) {
            return 0;
        }
        if ( ( placeableMask & CollisionType.A ) == CollisionType.A && this.foreground == TerrainType.PlaceableCollideA ) {
            return 1;
        }
        if( ( placeableMask & CollisionType.B ) == CollisionType.B && this.foreground == TerrainType.PlaceableCollideB ) {
            return 1;
        }

        return this.GetCollisionData();
    }



    public bool IsPlatform () {
        return TileRules.IsPlatform ( this.foreground );
    }

    public bool IsVisible () {
        return TileRules.IsVisible ( this.foreground );
    }

    public bool GetValidFixture () {
        // Relies on enum order: only types declared before Formation count.
        return this.foreground != TerrainType.Empty && this.foreground < TerrainType.Formation;
    }

    public bool ForegroundBlockLight {
        get {
            // Platforms never block light, whatever their terrain.
            if ( this.IsPlatform() ) {
                return false;
            }
            else {
                return this.foreground != TerrainType.Empty && !TileRules.IsGlass( this.foreground ) && !TileRules.IsSystem( this.foreground );
            }

        }
    }

    public bool BackgroundBlockLight {
        get {
            return this.background != TerrainType.Empty && !TileRules.IsGlass( this.background ) && !TileRules.IsSystem( this.background );
        }
    }
}
