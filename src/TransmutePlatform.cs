/*
 * Converts a player's stock of one item into another in whole batches, on the server only.
 * TransmuteRift sets inputGUID, outputGUID, inputPerUse, maxUses and the rift link before any
 * activation. Each activation consumes as many batches as the remaining uses allow and reports the
 * new count back to the rift.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Creatures", "TransmutePlatform")]
public class TransmutePlatform : BaseCreature

{
	public Rift rift;
	public string inputGUID = string.Empty;
	public string outputGUID = string.Empty;
	public int maxUses = 10;
	public int inputPerUse = 5;
	private CreatureData creatureData;

	public TransmutePlatform() {
	}

	public override void init() {
		base.init();
		// Cached here for the health values and reused in onKill for the death sprite name.
		this.creatureData = (CreatureData)this.scriptedEntity.data;
		this.scriptedEntity.size = new Vector2(3, 5);
		this.scriptedEntity.offset = new Vector2(-1.5f, -2.5f);
		this.scriptedEntity.maxHealth = this.creatureData.Health;
		this.scriptedEntity.health = this.scriptedEntity.maxHealth;
		this.scriptedEntity.collides = Collides.Fixed;
		this.scriptedEntity.ignoreTerrain = true;
		((Creature)this.scriptedEntity).allowKnockback = false;
		((Creature)this.scriptedEntity).allowAutoCleanup = false;
		this.scriptedEntity.mask = CollisionType.A;
		this.scriptedEntity.factionID = 1;
	}

	public override void OnActivated (PlayerEntity activator) {
		if(gc.net.IsClient) return;

		Debug.Log("Activated");

		TangibleData input = EGame.i.getDatabase().getTangible<TangibleData>(this.inputGUID);
		TangibleData output = EGame.i.getDatabase().getTangible<TangibleData>(this.outputGUID);
		Item inputItem = new Item {TangibleGUID = input.guid, Charges = 1};
		// A missing output tangible gives an empty GUID, and the CanReceive check below is then
		// skipped.
		Item outputItem = new Item {TangibleGUID = output == null ? string.Empty : output.guid, Charges = 1};

		int hasItemTotal = activator.Container.inventory.getTotal(inputItem);

		Debug.Log("Has " + hasItemTotal);



		if(hasItemTotal < this.inputPerUse) {
			return;
		}

		// Caps input at what the remaining uses can consume; e.g. 10 uses at 5 per use caps it at
		// 50.
		if(hasItemTotal > this.maxUses * this.inputPerUse) {
			hasItemTotal = this.maxUses * this.inputPerUse;
		}

		Debug.Log("Has (Capped) " + hasItemTotal + " Max Uses " + this.maxUses);



		// Integer division drops leftovers: 37 items at 5 per use gives 7 uses, and the next line
		// trims the total to 35, so 2 items stay with the player.
		int proposedUseCount = hasItemTotal / this.inputPerUse;

		Debug.Log("Proposed UseCount " + proposedUseCount);

		hasItemTotal = proposedUseCount * this.inputPerUse;
		Debug.Log("Recalc Has (Capped) " + hasItemTotal);

		outputItem.Charges = proposedUseCount;
		// If the output doesn't fit, nothing is removed and maxUses stays the same, but the rift
		// is still notified below.
		if(output == null || activator.Container.inventory.CanReceive(outputItem)) {
			activator.Container.inventory.RemoveCraftingItems(inputItem, hasItemTotal);
			activator.Container.inventory.Insert(outputItem, true, true);
			this.maxUses -= proposedUseCount;

			Debug.Log("Charges Gained " + outputItem.Charges);
		}

		TransmuteRift transmuteRift = (TransmuteRift)this.rift.Script;
		// The rift compares this count with its own copy to tell whether this activation converted
		// anything.
		transmuteRift.OnPlatformActivated(activator, this.maxUses);

		Debug.Log("MaxUses Final " + this.maxUses);
	}

	public override void onKill() {
		this.deathEffect = new AnimationEffect(this.scriptedEntity.pos.x, this.scriptedEntity.pos.y, "DeathEffectPrefix" + this.creatureData.sprite + "DeathEffectSuffix", 160, 192, 0.085f, new int[]{
			0,
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8
		}, false);
		base.onKill();
	}
}
