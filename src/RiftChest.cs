/*
 * Scripted behaviour for a chest creature. It sets up an immovable, undamageable, one-health
 * entity that fades in through an animation. On first activation, it plays an opening animation,
 * gives the activator the rift's loot, and then removes itself.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

[Factory("Creatures", "RiftChest")]
public class RiftChest : ScriptedEntityBehaviour
{
	/// <summary>
	/// Read by OnActivated; init does not assign it, so it must be set after creation.
	/// </summary>
	public RiftData riftData;
	bool looted;

	public override void init()
	{
		base.init();
		scriptedEntity.mask = CollisionType.A;
		scriptedEntity.ignoreDamage = true;
		scriptedEntity.ignorePhysics = true;
		scriptedEntity.ignoreTerrain = true;
		(scriptedEntity as Creature).allowKnockback = false;
		(scriptedEntity as Creature).allowAutoCleanup = false;

		scriptedEntity.size = new Vector2(3, 1);
		scriptedEntity.offset = new Vector2(-1.2f, -.5f);

		scriptedEntity.health = 1;
		scriptedEntity.maxHealth = 1;

		AnimationEffect anim = new AnimationEffect(scriptedEntity.pos.x - scriptedEntity.offset.x, scriptedEntity.pos.y - scriptedEntity.offset.y - 2.5f, "RiftChest_Chest_Appear", 128, 192, 0.066f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 });
		scriptedEntity.EOSWorld.spriteEffects.addEffect(EffectDepth.Last, anim);
		// The entity becomes visible on frame 5 of the appear animation.
		anim.anim.onFrame += (int frame) => { if (frame == 5) { scriptedEntity.visible = true; } };
	}

	public void GiveLoot(PlayerEntity activator, RiftData riftData)
	{
		if (riftData == null)
		{
			return;
		}
			
		List<Item> loot = riftData.getLoot();
		for (int i = 0; i < loot.Count; ++i)
		{
			if (!activator.insertItem(loot[i], true))
			{
                // Items that do not fit into the activator's inventory are dropped at the chest's
                // position instead.
                WorldItem.CreateWorldItem(scriptedEntity.pos.x, scriptedEntity.pos.y, scriptedEntity.currentWorld, loot[i]);
				//drop on the ground you scrub
			}
		}
	}

	public override void OnActivated(PlayerEntity activator)
	{
		if (looted)
		{
			return;
		}

		// Set before anything else, so later activations return immediately.
		looted = true;

		AnimationEffect anim = new AnimationEffect(scriptedEntity.pos.x - scriptedEntity.offset.x, scriptedEntity.pos.y - scriptedEntity.offset.y - 0.5f, "RiftChest_Chest_Open", 128, 64, 0.066f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });
		// Loot is rolled only where the code is not a client; clients only play the animation.
		if (!gc.net.IsClient)
		{
			GiveLoot(activator, riftData);
		}
		scriptedEntity.EOSWorld.spriteEffects.addEffect(EffectDepth.Last, anim);
		// The chest kills itself on frame 4 of the opening animation.
		anim.anim.onFrame += (int frame) => { if (frame == 4) { scriptedEntity.kill(); } };
	}
}
