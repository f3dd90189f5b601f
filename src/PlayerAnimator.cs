/*
 * Picks the player's animation on each update from whether the player is standing, airborne or
 * flying. It remembers the flying flag so that the first airborne update after flight plays Jump.
 */
using Jurassic.Library;

public class PlayerAnimator
{

	public PlayerAnimator()
	{
	}

	private bool wasFlying;

	public void Update( PlayerEntity player, bool didJump )
	{
		// A downed player keeps its current animation, and wasFlying is not updated.
		if( player.Death.Downed )
		{
			return;
		}
		if( player.standing )
		{
			if( didJump && player.currentAnimName != PlayerAnimations.Jump )
			{
				player.setAnimation( PlayerAnimations.Jump );
			}
			else if( player.vel.x > 0f )
			{
				// Moving right while Flipped shows SkidRight; moving left shows SkidRight when not
				// Flipped.
				if( player.Flipped )
				{
					player.setAnimation( PlayerAnimations.SkidRight );
				}
				else
				{
					player.setAnimation( PlayerAnimations.Run );
				}
			}
			else if( player.vel.x < 0f )
			{
				if( player.Flipped )
				{
					player.setAnimation( PlayerAnimations.Run );
				}
				else
				{
					player.setAnimation( PlayerAnimations.SkidRight );
				}
			}
			else
			{
				player.setAnimation( PlayerAnimations.Idle );
			}
		}
		else if( player.flying == false )
		{
			// After that first update, Fall takes over once Jump has looped at least once or
			// another animation is showing.
			if( wasFlying )
			{
				player.setAnimation( PlayerAnimations.Jump );
			}
			else if( player.currentAnimName == PlayerAnimations.Jump && player.currentAnims[0].loopCount != 0 ||
				(player.currentAnimName != PlayerAnimations.Jump) )
			{
				player.setAnimation( PlayerAnimations.Fall );
			}
		}
		else
		{
			player.setAnimation( PlayerAnimations.Flying );
		}
		wasFlying = player.flying;
	}
}
