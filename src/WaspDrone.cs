/*
 * Flying creature steered by its navigator that spawns copies of itself. CreateCreature builds a
 * new creature from the WaspDrone data at the drone's position and hands it the drone's most hated
 * target. WaspDroneAttack decides when spawning happens, and only the server starts the FSM, in
 * WaspDroneWander.
 */
using UnityEngine;

[Factory("Creatures", "WaspDrone")]
public class WaspDrone : BaseCreature {
    #region Locals
    private AnimationEffect boomEffect;
	private ProjectileData projectileData;
    private CreatureData droppedDrone;
	public Timer fireTimer = new Timer(7);	
    public Timer MovementShake = new Timer(1.5f);
    private string droppedCreature = "WaspDrone";
    #endregion

    #region NetworkReadWrite

    #endregion
    #region Init
    public WaspDrone() {
		}


    override public void BaseCreature_OnInit() {
      scriptedEntity.useNaviator = true;
      targetFactionID = 1;
      // droppedCreature names this same creature type, so each drop is another WaspDrone.
      droppedDrone = EGame.i.getDatabase().getTangible<CreatureData>(droppedCreature);
			
      //setup movement
      scriptedEntity.mask = CollisionType.B;
      scriptedEntity.checkAgaints = CollisionType.Both;
      scriptedEntity.bounciness = 1.2f;
      scriptedEntity.minBouceVelocity = 0.1f;

      scriptedEntity.ignoreGravity = true;
			scriptedEntity.nav.mass = 5;
			scriptedEntity.nav.maxSpeed = 2.0f;

      if (!gc.net.IsClient) {
        FSM.ChangeState(WaspDroneWander.i);
      }
    }
    #endregion

    override public void BaseCreature_Update() {
      // Keeps the effect mirrored with the sprite, shifting it 0.3 on x when flipped.
      if (boomEffect != null) {
        boomEffect.flipX = scriptedEntity.currentAnim.flipX;
        boomEffect.pos.x = boomEffect.flipX ? 0.3f : 0.0f;
      }
    }

    override public void BaseCreature_onKill() {
    }

    override public void BaseCreature_recieveDamage(DamageType damageType, int amount, Entity from) {
    }

    public void CreateCreature()
    {

      // With no target there is no spawn. Otherwise, the new creature starts out already hating
      // the same target.
      if (MostHated == null) return;
				Creature DroppedMonster = EGame.i.getCreatureFactory().Create(droppedDrone, scriptedEntity.currentWorld, scriptedEntity.pos.x, scriptedEntity.pos.y, false);
        // The drop sound plays only when the factory returned a creature.
        if (DroppedMonster != null)
        {
          ((BaseCreature)DroppedMonster.script).SetMostHated(mostHated);
					PlaySound("WaspDroneDrop", true);
        }
    }
}
