/*
 * Puts the owning player on a hoverboard while the action is active. OnActivate saves the owner's
 * offset and size, then reshapes them. It raises horizontal max speed to 40, lowers friction to 5,
 * hides the tool renderer and adds a looping board animation. OnDeactivate ends the animation and
 * restores the saved offset and size. It then sets friction to 60 and takes max speed from the
 * Speed attribute.
 */
using System;
using UnityEngine;

[FactoryAttribute("Actions", "HoverboardAction")]
public class HoverboardAction : Action
{
	AnimationEffect hoverboard;

    public HoverboardAction()
    {
    }
	
    Vector2 oldOffset;
	Vector2 oldSize;
	public override bool OnActivate()
	{
		// Loops animation frames 2 to 7 of a 96×64 sheet at 0.11 s per frame.
		hoverboard = new AnimationEffect(1.25f, 1.5f, f.S.A.jn(-1639549266), 96, 64, 0.11f, new int[]
		{
			2,
			3,
			4,
			5,
			6,
			7
		}, true);
		// Offset and size are saved before being changed, so OnDeactivate can put them back.
		this.oldOffset = this.owner.offset;
		this.owner.offset.x = -1.5f;
		this.owner.offset.y = -0.4f;
		this.owner.maxVel.x = 40f;
		this.owner.friction.x = 5f;
		this.oldSize = this.owner.size;
		this.owner.size.x = 2.5f;
		this.owner.size.y = 3.5f;
		this.owner.getToolRenderer().visible = false;
		this.owner.effects.addEffect(EffectDepth.Last, this.hoverboard);
		return true;
	}
	public override void OnUpdate()
	{
		bool inactive = !this.activated;
		if (!inactive)
		{
			// Each active frame mirrors the board to match the owner's facing.
			this.hoverboard.flipX = this.owner.Flipped;
			bool flipped = this.owner.Flipped;
			if (flipped)
			{
				this.hoverboard.pos.x = 1.25f;
			}
			else
			{
				this.hoverboard.pos.x = 1.25f;
			}
		}
	}
	public override void OnDeactivate()
	{
		// Guards against deactivating before any board was created.
		bool hasHoverboard = this.hoverboard != null;
		if (hasHoverboard)
		{
			this.hoverboard.done = true;
		}
		this.owner.friction.x = 60f;
		this.owner.maxVel.x = this.owner.Stats.attributes[PlayerAttribute.Speed];
		this.owner.size = this.oldSize;
		this.owner.offset = this.oldOffset;
		this.owner.getToolRenderer().visible = true;
	}
}
