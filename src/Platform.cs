/*
 * Moving platform that travels back and forth along the line from start to end given by
 * SetMovement. It reverses whenever it has gone farther from one end point than the segment is
 * long.
 */
using UnityEngine;

[FactoryAttribute("Creatures", "Platform")]
public class Platform : BaseCreature
{
	private Vector2 start;
	private Vector2 end;
	private float speed;

	public void SetMovement(float speed, Vector2 start, Vector2 end)
	{
		this.speed = speed;
		this.start = start;
		this.end = end;
	}

	public override void BaseCreature_OnInit()
	{
		scriptedEntity.collides = Collides.Fixed;
		scriptedEntity.animSheet = new AnimationSheet("Env/Tuxedo_Forest/jungle/jungle_platform", 128, 32, "jungle_platform");
		scriptedEntity.addAnim("Idle", 0.11f, new int[1], true);
		scriptedEntity.currentAnim = scriptedEntity.anims["Idle"];
		scriptedEntity.offset = -new Vector2(2f, 0.5f);
		scriptedEntity.ignoreTerrain = true;
		scriptedEntity.size = new Vector2(4f, 1f);
		scriptedEntity.pos += new Vector2(-1f, 1f);
		scriptedEntity.ignoreGravity = true;
	}

	public override void BaseCreature_Update()
	{
		scriptedEntity.currentAnim.flipX = false;
		// A positive speed moves toward end. Example with start (0,0) and end (4,0): at x 4.1 the
		// squared distance from start, 16.81, is over 16, so speed turns negative. The negative
		// branch checks against end the same way.
		Vector2 v = end - start;
		if (speed > 0f)
		{
			float sqrMagnitude = (start - scriptedEntity.pos).sqrMagnitude;
			float sqrMagnitude2 = v.sqrMagnitude;
			if (sqrMagnitude > sqrMagnitude2)
			{
				speed = -speed;
			}
		}
		else
		{
			float sqrMagnitude = (end - scriptedEntity.pos).sqrMagnitude;
			float sqrMagnitude2 = v.sqrMagnitude;
			if (sqrMagnitude > sqrMagnitude2)
			{
				speed = -speed;
			}
		}
		// If start equals end, normalized gives zero and the platform stays still.
		scriptedEntity.vel = v.normalized * speed;
	}
}
