/*
 * Lets a holopet mine alongside its owner's pick. Every 0.2 s, update checks whether the owner is
 * a player holding the trigger with a pick aimed at a tile within the pet's "activationDistance".
 * If so it raises isMining, and draw reads that flag to show or hide a laser from the pet to the
 * tile. Only the local owner's copy actually deals heat damage to the tile, so remote copies show
 * the laser without damaging anything.
 */
using UnityEngine;

[Factory("Holopets", "MiningHelper")]
public class HolopetMiningHelper : ScriptedEntityBehaviour {
	private Holopet pet;
	private Laser laser;
	private bool isMining;

	private Timer miningTimer = new Timer(0.2);

	private Point currentTarget = new Point();

	public override void init() {
		pet = (Holopet)scriptedEntity;
	}

	public override void update() {
		// Between ticks isMining keeps its last value, so the laser stays steady for the whole 0.2
		// s.
		if(!miningTimer.expired()){
			return;
		}

		isMining = false;
		miningTimer.reset();

		if(pet.EOSWorld == null){
			return;
		}
		
		if(!pet.owner.LeftTriggerDown){
			return;
		}
		
		if(pet.owner.entityTypeID != EntityType.Player){
			return;
		}
		
		Tool activeTool = ((PlayerEntity)pet.owner).Container.getActiveTool();
		if(activeTool == null || activeTool.data.behaviour != "pick"){
			return;
		}
		
		bool foreground = ((ToolPick)activeTool).GetForegroundMode();
		currentTarget = ((ToolPick)activeTool).GetTargetPoint();

		// A target of (0,0) is treated as the pick having no target.
		if(currentTarget.x == 0 && currentTarget.y == 0){
			return;
		}
		
		float MinDistance = pet.holopetData.GetCustomFloat("activationDistance");
		int cycleDamage = pet.holopetData.GetCustomInt("damageAmount");

		if(Vector2.Distance(pet.pos, new Vector2(currentTarget.x, currentTarget.y)) > MinDistance){
			return;
		}
		
		isMining = true;
		
		// Only the local player's copy applies damage, and predefined event-locked tiles are never
		// damaged.
		if(pet.owner == EGame.i.getLocalPlayer()  &&  !pet.EOSWorld.IsPredefinedEventLocked(currentTarget.x, currentTarget.y)){
			pet.EOSWorld.DoDamageTile(foreground, TileDamageType.Heat, true, cycleDamage, currentTarget.x, currentTarget.y, true, !foreground);
		}
	}

	public override void onKill() {
		if(laser != null){
			Laser.Remove(laser);
		}
	}

	public override void draw() {
		base.draw ();

		if(isMining){
			if(laser == null){
				// On the first mining frame the laser is only created. It is positioned and shown
				// from the next draw.
				laser = pet.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>("lava_tool_laser"));
			}else{
				Vector2 start = pet.pos;
				// The beam starts at the pet's right edge unless it is flipped, and it aims at the
				// tile's center (+0.5).
				if(!pet.currentAnim.flipX){
					start.x += scriptedEntity.size.x;
				}
				laser.SetPosition( start.x, start.y, currentTarget.x + 0.5f, currentTarget.y + 0.5f);
				laser.SetVisible(true);
			}
		}else{
			if(laser != null){
				laser.SetVisible(false);
			}
		}
	}
}
