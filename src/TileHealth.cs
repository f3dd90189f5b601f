/*
 * Tracks damage for world cells in a dictionary keyed by a point hash of x and y, storing only
 * tiles below their start health. DamageTile and RepairTile read the cell's foreground, or its
 * background when the foreground is empty, to get the start health. They clamp the change into
 * range and drop the entry once the tile is destroyed or fully repaired. UpdateTileHealth records
 * the time used as each entry's last tick, and on each timer expiry HealthTick clears heat damage
 * left untouched for over five seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileHealth {

    /// <summary>
    /// A missing key means the cell is at full start health.
    /// </summary>
    private Dictionary<int , DamagedTile> damagedTiles = new Dictionary<int , DamagedTile>();
    private EdgeDynamicWorld world;
    /// <summary>
    /// This time is captured in UpdateTileHealth, so entries created before the first update get
    /// zero as their last tick.
    /// </summary>
    private float timeNow;
    
    private Timer tileHealthTick = new Timer(1);

    public TileHealth ( EdgeDynamicWorld world ) {
        this.world = world;
    }

    public void UpdateTileHealth () {
        this.timeNow = Time.time;
        if ( this.tileHealthTick.expired() ) {
            this.tileHealthTick.reset();
            if ( this.damagedTiles.Count != 0 ) {
                this.HealthTick();
            }
        }
    }

    public int GetStartHealth( TerrainType terrainType ) {
        // Both branches give 100, so every terrain currently starts at 100 health.
        switch ( terrainType ) {
            case TerrainType.Dirt: {
                return 100;
            }
            default: {
                return 100;
            }
        }
    }

    public bool HasDamagedState( int x , int y ) {
        if ( this.damagedTiles.Count == 0 ) {
            return false;
        }
        // The ushort casts wrap negative coordinates, so an x of -1 hashes as 65535.
        int pHash = EdgeWorld.GetPointHash( (ushort)x , (ushort)y );

        return this.damagedTiles.ContainsKey( pHash );
    }

    public int GetHealth( int x , int y ) {
        int pHash = EdgeWorld.GetPointHash( (ushort)x , (ushort)y );
        TerrainType terrainType = this.world.GetForeground( x , y );
        if ( terrainType == TerrainType.Empty ) {
            terrainType = this.world.GetBackground( x , y );
        }
        if ( !this.damagedTiles.ContainsKey( pHash ) ) {
            return this.GetStartHealth( terrainType );
        }

        return this.damagedTiles[pHash].health;
    }

    public TileDamageType GetDamageType( int x , int y ) {
        int pHash = EdgeWorld.GetPointHash( (ushort)x , (ushort)y );
        TerrainType terrainType = this.world.GetForeground( x , y );
        if ( terrainType == TerrainType.Empty ) {
            terrainType = this.world.GetBackground( x , y );
        }
        if ( !this.damagedTiles.ContainsKey( pHash ) ) {
            return TileDamageType.None;
        }

        return this.damagedTiles[pHash].damageType;
    }

    public void ClearDamage( int x , int y ) {
        int pHash = EdgeWorld.GetPointHash( (ushort)x , (ushort)y );
        if ( this.damagedTiles.ContainsKey( pHash ) ) {
            this.damagedTiles.Remove( pHash );
        }

    }

    /// <summary>
    /// Returns true when the tile ends at full health. An undamaged cell gets a Repairing entry
    /// whose health is the amount itself, so amount 40 stores 40. An existing entry at 70 plus 40
    /// clamps to 100 and is removed.
    /// </summary>
    public bool RepairTile( int x , int y , int amount ) {
        int pHash = EdgeWorld.GetPointHash( (ushort)x , (ushort)y );
        TerrainType terrainType = this.world.GetForeground( x , y );
        if ( terrainType == TerrainType.Empty ) {
            terrainType = this.world.GetBackground( x , y );
        }
        if ( this.damagedTiles.ContainsKey( pHash ) ) {
            DamagedTile dt = this.damagedTiles[pHash];
            int newHealth = (int)Mathf.Clamp( dt.health + amount , 0 , this.GetStartHealth( terrainType ) );
            if ( newHealth == this.GetStartHealth( terrainType ) ) {
                this.damagedTiles.Remove( pHash );
                return true;
            }
            else {
                dt.health = newHealth;
            }
        }
        else {
            DamagedTile dt = new DamagedTile() {
                damageType = TileDamageType.Repairing , health = (int)Mathf.Clamp( amount , 0 , this.GetStartHealth( terrainType ) ) , lastTick = this.timeNow
            };
            if ( dt.health == this.GetStartHealth( terrainType ) ) {
                return true;
            }
            this.damagedTiles.Add( pHash , dt );
        }

        return false;
    }

    /// <summary>
    /// Returns true when the tile is destroyed. A fresh cell hit for 30 stores 70; hitting it again
    /// for 80 clamps to 0, removes the entry and returns true. A first hit of 100 or more returns
    /// true without storing anything.
    /// </summary>
    public bool DamageTile ( int x , int y , TileDamageType tileDamageType , int damage ) {
        int pHash = EdgeWorld.GetPointHash( (ushort)x , (ushort)y );
        TerrainType terrainType = this.world.GetForeground( x , y );
        if ( terrainType == TerrainType.Empty ) {
            terrainType = this.world.GetBackground( x , y );
        }
        if ( this.damagedTiles.ContainsKey( pHash ) ) {
            DamagedTile dt = this.damagedTiles[pHash];
            int newHealth = (int)Mathf.Clamp( dt.health - damage , 0 , this.GetStartHealth( terrainType ) );
            if ( newHealth == 0 ) {
                this.damagedTiles.Remove( pHash );
                return true;
            }
            else {
                dt.health = newHealth;
                // Refreshing the last tick delays the heat expiry in HealthTick.
                dt.lastTick = this.timeNow;
            }
        }
        else {
            DamagedTile dt = new DamagedTile() {
                damageType = tileDamageType , health = (int)Mathf.Clamp( this.GetStartHealth( terrainType ) - damage , 0 , this.GetStartHealth( terrainType ) ) , lastTick = this.timeNow
            };
            if ( dt.health == 0 ) {
                return true;
            }
            this.damagedTiles.Add( pHash , dt );
        }

        return false;
    }

    public void HealthTick () {
        // The keys are copied first because removing from a Dictionary while enumerating it
        // throws.
        List<int> keys = new List<int>( this.damagedTiles.Keys );
        foreach ( int key in keys ) {
            ushort x , y;
            EdgeWorld.GetPointHash( key , out x , out y );
            DamagedTile dt = this.damagedTiles[key];
            TerrainType terrainType = this.world.GetForeground( x , y );
            if ( terrainType == TerrainType.Empty ) {
                terrainType = this.world.GetBackground( x , y );
            }
            // Uses Time.time rather than timeNow; entries that are not heat damage are never
            // removed here.
            if ( dt.damageType == TileDamageType.Heat && dt.lastTick + 5 < Time.time ) {
                this.world.spriteEffects.addEffect( EffectDepth.Last , new AnimationEffect( x + 0.5f , y + 0.5f , "toolFxTileSmoke" , 32 , 32 , 0.08f , new int[] { 0 , 1 , 2 , 3 , 4 , 5 , 6 , 7 , 8 , 9 , 10 , 11 } , false ) );
                this.damagedTiles.Remove( key );
            }

        }
    }
}
