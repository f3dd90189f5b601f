/*
 * A small projectile that faces along its velocity and removes itself when it hits terrain.
 */
using UnityEngine;
				
[Factory("Projectiles", "Genaricshot")]
public class Genaricshot : ScriptedEntityBehaviour
{
	public Genaricshot () {}
			
	public override void init()
	{ 
		scriptedEntity.animSheet = new AnimationSheet("Tools/weapon_anims",32,32, "anim_dig");
		scriptedEntity.addAnim("anim_collide", .05f, new int[] {0,1,2,3}, false);
		
		// A 0.5 by 0.5 box with a -0.25 offset centres the collision area on the position.
		scriptedEntity.size = new Vector2(.5f,.5f);
		scriptedEntity.offset = new Vector2(-.25f,-.25f);
		
		// The angle comes from the velocity at init, so velocity must already be set when init
		// runs; a zero velocity gives angle 0.
		scriptedEntity.rotation = Mathf.Atan2(scriptedEntity.vel.y, scriptedEntity.vel.x) * Mathf.Rad2Deg;
	}

    public override void collideTerrain(TraceResult trace)
	{
		// Kills the shot before the base collision handling runs.
		scriptedEntity.kill();
		base.collideTerrain(trace);
	}
}
