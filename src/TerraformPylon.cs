/*
 * Sets a terraform pylon up as a fixed 1x5 creature that ignores damage, terrain and knockback. It
 * adds a point light once it is in a world, removes the light on death, and switches to the TP_Die
 * animation when activated.
 */
using UnityEngine;

[FactoryAttribute("Creatures", "TerraformPylon")]
public class TerraformPylon : ScriptedEntityBehaviour
{
	DynamicPointLight light;

	public override void init()
	{
		scriptedEntity.ignoreDamage = true;
		scriptedEntity.collides = Collides.Fixed;
		scriptedEntity.ignoreTerrain = true;
		((scriptedEntity as Creature)).allowKnockback = false;
		((scriptedEntity as Creature)).allowAutoCleanup = false;

		scriptedEntity.health = 1;
		scriptedEntity.maxHealth = 1;
		
		// The shift is half of the 1x5 size set below.
		scriptedEntity.offset.x -= 0.5f;
		scriptedEntity.offset.y -= 2.5f;

		scriptedEntity.size.x = 1;
		scriptedEntity.size.y = 5;
	}

	public override void update()
	{
		// Waits until the entity has a world, then creates the light once.
		if(light == null && scriptedEntity.EOSWorld != null)
		{
			light = scriptedEntity.EOSWorld.nLighting.CreatePointLight( scriptedEntity.pos, 8, 1f );
		}
	}

	public override void onKill()
	{
		if(light != null)
			scriptedEntity.EOSWorld.nLighting.RemoveLightSource( light );
		// Cleared so a later update can create a fresh light.
		light = null;
	}

	public override void OnActivated(PlayerEntity activator)
	{
		scriptedEntity.currentAnim = scriptedEntity.anims["TP_Die"];
	}
}
