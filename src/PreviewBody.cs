using Lidgren.Network;
using UnityEngine;

/// <summary>
/// For building previews in the inventory, tries to act as much like an actual player as possible.
/// </summary>
public class PreviewBody : Humanoid
{
    public PreviewBody(World world, float x, float y, EntitySettings settings)
        : base(world, x, y, settings)
	{
	}

    public override void LoadSettings(EntitySettings settings)
    {
        base.LoadSettings(settings);
        friction = new Vector2(60, 0);
        maxVel = new Vector2(10, 40);
        collides = Collides.Active; //so we don't fly off into space
        mask = CollisionType.A;
        checkAgaints = CollisionType.Both;

    }

    public override void update()
    {
        base.update();
        // The preview faces the other way for as long as X is held, re-read every frame.
        flip = Input.GetKey(KeyCode.X);
    }

   
}
