/*
 * A tile placement tool. While the local player aims, OnUpdate clamps the aim to 16 units and
 * checks that the current world can fill that cell in the chosen layer and, in foreground mode,
 * that no entity stands there. It places the tile when the left trigger is held, the burst timer
 * has expired and an inventory charge is spent. Reload toggles between the foreground and
 * background layers. OnDraw shows the layer's laser and a valid or invalid marker from the state
 * OnUpdate left.
 */
using System.Collections.Generic;
using UnityEngine;

[Factory("Tools","Tilegun" )]
public class Tilegun : Tool {
        
    private Animation invalid;
    private Animation valid;
    /// <summary>
    /// True places tiles into the foreground layer; OnReload toggles it.
    /// </summary>
    private bool foregroundMode = true;
    /// <summary>
    /// Set in each OnUpdate and read by OnDraw. It stays false for owners other than the local
    /// player, so they only ever show the invalid marker.
    /// </summary>
    private bool isValidPlacement = false;
    private Point validPoint;

    private Entity[] entities = new Entity[ 64 ];
    /// <summary>
    /// The cooldown between placements; it starts at 0 and is set to 0.1 after each placement.
    /// </summary>
    private Timer placementBurst = new Timer( 0 );

    private Laser fgLaser;
    private Laser bgLaser;

    private bool wasRightDown;

    private float maxRange = 16;

    private TileData tileData;

    public override void OnEquip () {

        // Throws InvalidCastException if the equipped data is not TileData.
        this.tileData = (TileData)this.data;

        this.toolRenderer.offset = new Vector2( -0.1f , -0.3f );
        this.toolRenderer.pivot = new Vector2( -0.1f , -0.8f );
        this.toolRenderer.muzzle = new Vector2( 1.3f , -0.3f );
        this.toolRenderer.detailPivot = new Vector2( 1.15f , 0 );

        this.toolRenderer.setToolPart( ToolPart.Frame , "toolGunTileArm" );
        this.toolRenderer.setDetail( "icons/" + this.data.icon );
        this.toolRenderer.setOverlayFX( new AnimationSheet( "toolGunTileEffect" , 64 , 32 , "systems" ) , 0.05f , new int[] { 0 , 1 , 2 , 3 , 4 , 5 } , false );

        this.invalid = new Animation( new AnimationSheet( "toolTileInvalid" , 42 , 42 , "systems" ) , 0.05f , new int[] { 0 , 1 , 2 , 3 , 4 , 5 } , false );
        this.valid = new Animation( new AnimationSheet( "toolTileValid" , 42 , 42 , "systems" ) , 0.05f , new int[] { 0 , 1 , 2 , 3 , 4 , 5 } , false );

        this.fgLaser = this.owner.EOSWorld.laserManager.AddLaser( EGame.i.getDatabase().getTangible<LaserData>( "fgTileLaser" ) );
        this.bgLaser = this.owner.EOSWorld.laserManager.AddLaser( EGame.i.getDatabase().getTangible<LaserData>( "bgTileLaser" ) );

        // A red channel of 0.5 marks foreground mode; OnReload switches it to 1 for background.
        this.toolRenderer.color.r = 0.5f;
    }

    /// <summary>
    /// Releases both lasers created in OnEquip and clears the renderer.
    /// </summary>
    public override void OnUnequip() {
        if( this.fgLaser != null ) {
            Laser.Remove( this.fgLaser );
        }
        if( this.bgLaser != null ) {
            Laser.Remove( this.bgLaser );
        }
        this.toolRenderer.clear();
    }
    

    public override void OnReload () {

        // With no world, nothing changes, so the mode stays as it was.
        if ( this.owner.EOSWorld == null ) {
            return;
        }

        if( EGame.i.getLocalPlayer() == this.owner ) {
            // Only the local player's tool flips the mode, but the colours below are reapplied for
            // any owner to match the current mode.
            this.foregroundMode = !this.foregroundMode;
        }
        gc.system.sound.Play2D( "menuChange" , 1.0f );
        
        if ( this.foregroundMode ) {
            this.toolRenderer.detailColor = Color.white;
            this.toolRenderer.color.r= 0.5f;

        }
        else {
            this.toolRenderer.detailColor = new Color( 1 , 0.4f , 0.5f );
            this.toolRenderer.color.r= 1f;
        }


    }

    public override void OnUpdate () {

        if( EGame.i.getLocalPlayer() != this.owner ) {
            return;
        }

        if ( this.owner.EOSWorld == null ) {
            return;
        }


        
        if ( !this.owner.EOSWorld.allowTilePlacement ) {
            return;
        }


        this.wasRightDown = this.owner.RightTriggerDown;

        this.valid.update();
        this.invalid.update();
        
        Vector2 from = this.owner.GetMuzzlePosition();
        Vector2 to = this.owner.GetTargetPosition();
        
        Vector2 direction = to - from;
        

        if ( direction.magnitude > this.maxRange ) {
            // Clamps the target to maxRange along the aim line: a muzzle at (0,0) and a target at
            // (30,40) give length 50, so the point becomes (9.6,12.8).
            to = direction.normalized * this.maxRange + from;
        }

        if( EGame.i.getCurrentWorld().CanFill( this.foregroundMode , (int)to.x,(int)to.y,this.tileData.tileType ) ) {

            to.x = Mathf.Floor( to.x );
            to.y = Mathf.Floor( to.y );
            int eCount = 0;
            
            // Only foreground placement is blocked by entities at the cell; background tiles
            // ignore them.
            if( this.foregroundMode ) {
                eCount = this.owner.EOSWorld.getEntitiesAtPoint( to , null , ref this.entities , true );

            }
            if( eCount == 0 ) {
                this.isValidPlacement = true;
                this.validPoint.x = (int)to.x;
                this.validPoint.y = (int)to.y;
            }
            else {
                this.isValidPlacement = false;
            }
        }
        else {
            this.isValidPlacement = false;
        }

       // Platform tiles can never be placed in the background layer.
       if ( !this.foregroundMode && TileRules.IsPlatform( this.tileData.tileType ) ) {
            this.isValidPlacement = false;
        }

        // The && chain short-circuits, so a charge is removed from the inventory only after the
        // trigger, validity and cooldown checks pass.
        if( this.owner.LeftTriggerDown 
            && this.isValidPlacement
            && this.placementBurst.expired() 
            && ( this.owner as PlayerEntity ).Container.getInventory().RemoveCharge( this.item.TangibleGUID , 1 )
        ) {

            EdgeDynamicWorld world = EGame.i.getCurrentWorld();

            world.Fill( this.foregroundMode , this.validPoint.x , this.validPoint.y ,this.tileData.tileType, true );

            // Clients also write the tile into the matching network chunk, if one is found for the
            // cell and world.
            if( gc.net.IsClient ) {

                WorldNetChunk chunk = null;

                if( ENet.i.getWorldNetChunk( this.validPoint.x , this.validPoint.y, world.worldID , out chunk ) ) {

                    chunk.FillTile( this.foregroundMode , this.tileData.tileType, this.validPoint.x , this.validPoint.y );
                }
            }

                    this.placementBurst.set( 0.1f );
                    this.placementBurst.reset();
                    
                    world.spriteEffects.addEffect( EffectDepth.Last , new AnimationEffect( this.validPoint.x + 0.5f, this.validPoint.y + 0.5f, "toolFxTilePlace" , 32 , 32 , 0.1f , new int[] { 2 , 1 , 0 } , false ) );
                    gc.system.sound.Play( EGame.i.getDatabase().getTangible<SoundData>( "toolTilePlace" ) , new Vector2( this.validPoint.x + 0.5f, this.validPoint.y + 0.5f ) );

            
        }
    }

    public override void OnDraw () {
        // Both lasers are hidden first, so any early return below leaves none visible.
        if( this.fgLaser != null && this.bgLaser != null ) {
            this.fgLaser.SetVisible( false );
            this.bgLaser.SetVisible( false );
        }
        if ( this.owner.EOSWorld == null ) {
            return;
        }

        if ( !this.owner.EOSWorld.allowTilePlacement ) {
            return;
        }


        Vector2 target = this.owner.GetTargetPosition();
        Vector2 from = this.owner.GetMuzzlePosition();
        Vector2 direction = target - from;

        if( direction.magnitude > this.maxRange ) {
            target = direction.normalized * this.maxRange + from;
        }

        if( this.fgLaser != null && this.bgLaser != null ) {
            this.fgLaser.SetPosition( from.x , from.y , target.x , target.y );
            this.bgLaser.SetPosition( from.x , from.y , target.x , target.y );
            if( this.foregroundMode ) {
                this.fgLaser.SetVisible( true );
                this.bgLaser.SetVisible( false );
            }
            else {
                this.bgLaser.SetVisible( true );
                this.fgLaser.SetVisible( false );
            }
        }

        // The marker sits on the cell of the clamped aim point, offset by half a cell to centre
        // it.
        Vector2 validPosition = new Vector2( (int)target.x , (int)target.y );
        validPosition.x += 0.5f;
        validPosition.y += 0.5f;


        if ( this.isValidPlacement ) {
            this.valid.draw( validPosition.x , validPosition.y , Color.white );
        }
        else {
            this.invalid.draw( validPosition.x , validPosition.y , Color.white );
        }

    }
}
