/*
 * Action that, outside a client and when the owner has enough energy, drains that energy and makes
 * nearby scripted faction 2 creatures reduce their hate. The base activation runs in every case.
 */
using UnityEngine;

namespace Factories {
    [Factory("Actions", "AmnesiaAction")]
	public class AmnesiaAction : Action {
		
		public AmnesiaAction () {
        }
         
        public override bool OnActivate() {
            int range = 0;
            // The defaults are range 20, reduction 5 and energy drain 50.
            actionData.customData.getInt(Strings.Action.custom_data_aoe_range, out range, 20);
            float reduce = 5;
            actionData.customData.getFloat(Strings.Action.custom_data_previous_hate_reduce_amount, out reduce, 5);

			// Actions
			int energy_drain = 0;
			actionData.customData.getInt(Strings.Action.energy_drain, out energy_drain, 50);
			
			// Clients skip the effect entirely, but the base activation still runs.
			if(!gc.net.IsClient && owner.energy >= energy_drain) {
				owner.drainEnergy(energy_drain, owner);
	            
	            // Find all creature and give them some stuff to THINK ABOUT!
	            Entity[] entities = new Entity[16];
	            // The buffer holds 16 slots, so at most 16 entities nearby are considered.
	            int found = owner.EOSWorld.getEntitiesInRange(owner.pos, range, null, ref entities);
	            
	            for(int i = 0; i < entities.Length; i++) {
	                // The scan stops at the first empty slot, which marks the end of the filled
	                // part.
	                if(entities[i] == null)
	                    break;
	                
	                // Its a scripted creature
	                if(entities[i].entityTypeID == EntityType.Creature && entities[i].factionID == 2 && ((Creature)entities[i]).script != null) {
	                    ((BaseCreature)((Creature)entities[i]).script).ClearHate(reduce);
	                }
	            }
			}
            
            return base.OnActivate();
        }
    }
}
