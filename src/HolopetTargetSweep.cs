/*
 * Gives a holopet a 15 s sweeping attack. Once activated, while the player owner holds the
 * trigger, the pet chases the owner's aim point with terrain collision and full bounce. Every 0.1
 * s the local owner's copy deals randomized kinetic damage to nearby hostile creatures. Outside
 * the window, or when the trigger is released, the pet goes back to auto-follow.
 */
using UnityEngine;

[Factory("Holopets", "TargetSweep")]
public class HolopetTargetSweep : ScriptedEntityBehaviour {
	private Holopet pet;

	private Timer maxDuration = new Timer(15);

	private System.Random random;

	private Entity[] targetEntities = new Entity[5];
	private Timer damageTimer = new Timer(0.1);

	public override void init() {
		pet = (Holopet)scriptedEntity;
		// Starting expired keeps the pet idle until the first activation.
		maxDuration.forceDone();
		random = new System.Random();
	}

	public override void update() {
		if(maxDuration.expired()){
			pet.AutoMove = true;
			pet.ignoreTerrain = true;
			pet.vel = Vector2.zero;
			return;
		}

		if(pet.owner.entityTypeID != EntityType.Player){
			return;
		}
		
		if(!pet.owner.LeftTriggerDown){
			pet.AutoMove = true;
			pet.ignoreTerrain = true;
			pet.vel = Vector2.zero;
			return;
		}
		
		pet.AutoMove = false;
		pet.ignoreTerrain = false;
		pet.bounciness = 1;

		Vector2 target = pet.owner.GetTargetPosition();
		
		if(Vector2.Distance (target, pet.pos) > 3){
			// Speed grows with distance, for example 5 units away gives speed 50. Within 3 units
			// the previous velocity is kept.
			pet.vel = (target - pet.pos) * 10;
		}
		
		if(damageTimer.expired() && pet.owner == EGame.i.getLocalPlayer()){
			int cycleDamage = pet.holopetData.GetCustomInt("damageAmount");
			// Next's upper bound is exclusive, so damage 10 becomes 5 + 0..19, which gives 5 to
			// 24.
			cycleDamage = (cycleDamage/2) + random.Next(0, cycleDamage*2);

			damageTimer.reset();

			if(pet.owner == EGame.i.getLocalPlayer()){

				// Hits up to 5 entities within 1 unit, stopping at the first empty slot and
				// skipping non-creatures and the owner's faction.
				pet.currentWorld.getEntitiesInRange(pet.pos, 1, null, ref targetEntities);
			
				for(int i = 0; i < targetEntities.Length; i++){
					if(targetEntities[i] == null){
						break;
					}
					if(targetEntities[i].entityTypeID != EntityType.Creature){
						continue;
					}
					if(targetEntities[i].factionID == pet.owner.factionID){
						continue;
					}
					((Creature)targetEntities[i]).receiveDamage(DamageType.Kinetic, cycleDamage, pet.owner, DamageInfo.None, true);
				}
			}
		}
	}

	public override void OnActivated(PlayerEntity activator) {
		maxDuration.reset ();
	}
}
