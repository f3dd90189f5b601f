/*
 * Runs a pet entity that floats beside its owner. LoadSettings builds the sprite sheet and
 * animations from HolopetData and sets the frame size once the image loads. It also turns
 * collisions off. While AutoMove is set, each update eases the pet toward a point just above and
 * behind the owner.
 */
using UnityEngine;
public class Holopet : ScriptedEntity
{
	public HolopetData holopetData;
	public Humanoid owner;
	public bool AutoMove = true;
	
	public Holopet( World world, float x, float y, EntitySettings settings ) : base( world, x, y, settings )
	{
	}
	
	public override void LoadSettings( EntitySettings settings )
	{
		base.LoadSettings( settings );
		HolopetSettings hSettings = (HolopetSettings)settings;
		owner = hSettings.owner;
		
		holopetData = (HolopetData)data;
		
		animSheet = new AnimationSheet( holopetData.sprite, 0, 0, "petGfx" );
		
		animSheet.image.loadCallback = 
			delegate ( string path, bool successful )
			{
				// Frame size is the image split by the frame grid: a 256-pixel-wide sheet with
				// animFrames.x 4 gives 64-pixel frames.
				animSheet.width = animSheet.image.width / (int)holopetData.animFrames.x;
				animSheet.height = animSheet.image.height / (int)holopetData.animFrames.y;
			};

		if ( holopetData.animations != null )
		{
			foreach ( AnimationInfo info in holopetData.animations )
				addAnim( info.name, info.fps, info.frames, ! info.loop );
		}
		
		size = holopetData.colliderSize;
		
		if ( anims.ContainsKey( "idle" ) )
			currentAnim = anims[ "idle" ];
		
		// Shifts the sprite half a unit left and up.
		offset = -( Vector2.one * 0.5f );
		
		collides = Collides.Never;
		checkAgaints = CollisionType.None;
		mask = CollisionType.None;
	}
	
	public override void update()
	{
		base.update ();
		
		if ( AutoMove )
		{
			var targetPos = this.owner.pos;
			targetPos.y--;
			// Sits 2.5 units to the right when the owner is flipped and 2 units to the left
			// otherwise, one unit higher.
			targetPos.x += this.owner.Flipped ? 2.5f : -2;
			currentAnim.flipX = this.owner.Flipped;
			// Closes a fraction of the gap each frame: at 60 fps about 5%, so the pet trails
			// smoothly, and Lerp clamps the factor at 1 on long frames.
			this.pos = Vector2.Lerp( this.pos, targetPos, Time.deltaTime * 3f );
		}
	}
}
