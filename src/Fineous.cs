/*
 * Drives an NPC that hovers near the placeable it is anchored to and, on the non-client side,
 * shoots beams at visible enemy creatures. Movement and sprite facing run every frame on every
 * machine. Target choice, firing and animation choice run only when gc.net.IsClient is false. Two
 * timers decide the animation: talkTimer, restarted on activation, shows the talk animation, and
 * animTimer, restarted on each shot, shows the attack animation over it.
 */
using UnityEngine;

[FactoryAttribute("NPCs", "Fineous")]
public class Fineous : NPCScript
{
	NPC							npc;
	Vector2						muzzlePoint				= Vector2.zero;
	Creature					currentTarget;
	bool						lastFlip;
	string						projectileGUID			= FineousNames.FineousShot;
	int							damage;
	float						projectileSpeed			= 50;
	Timer						fireTimer				= new Timer(0.33f);
	Timer						talkTimer				= new Timer(10);
	Timer						animTimer				= new Timer(0.528f);
	
	public Fineous ()
	{
	}
	
	public override void init ()
	{
		base.init();
		
		npc											= (NPC) scriptedEntity;
		npc.ignoreTerrain							= true;
		npc.useNaviator 							= true;
		npc.nav.SetConfiguration(new SteeringConfiguration{wanderPower = 0.25f});	
		npc.nav.maxSpeed							= 1;
		npc.nearEntityRange							= 20;
		
		muzzlePoint.y 								= -2.1f;
		
	}
	
	public override void OnAnchored(Placeable placeable)
	{
		// Snaps to the same base anchor offset that update steers toward.
		npc.pos										= npc.GetAnchor().Middle + new Vector2(0,-1.5f);		
	}
	
	public override void collideTerrain (TraceResult trace)
	{			
		// Subtracting the vector from itself zeroes the wander target before the base collision
		// handling runs.
		npc.nav.steering.wanderTarget				-= npc.nav.steering.wanderTarget;	
		base.collideTerrain (trace);
	}
	
	public override void update ()
	{
		base.update();
		
		if (npc.GetAnchor() == null) return;
		
		
		
		
		
		
		Vector2 final								= (npc.GetAnchor().Middle + new Vector2(0,-1.5f)); 
		
		if (npc.GetAnchor().data.guid == FineousNames.FineousHome) final.y -= 3f;
		
		// A squared distance above 4 means more than 2 units away; the NPC then heads straight
		// back. For example, at (10,0) with a target of (0,0), the direction becomes (-1,0).
		if ((final-npc.pos).sqrMagnitude > 4){
			npc.nav.steering.wanderTarget 			= (final-npc.pos).normalized;
			npc.nav.forward							= npc.nav.steering.wanderTarget;			
			npc.nav.velocity						= npc.nav.steering.wanderTarget;
			 
		}
		
		// Applied every frame, so the vertical part of the wander target keeps shrinking by about
		// a third.
		npc.nav.steering.wanderTarget.y 			= npc.nav.steering.wanderTarget.y * 0.66f;
		 
		if(npc.currentAnim!=null) npc.currentAnim.flipX 	= npc.nav.forward.x>0;
		

		
		
		// Clients return here, so target choice, firing and animation switching below run only
		// where gc.net.IsClient is false.
		if (gc.net.IsClient) return;
		
		string				animation					= FineousNames.IdleAnim;
		if (!talkTimer.expired()) animation				= FineousNames.TalkAnim; 
		
		// Checked at most once per 0.33 timer units, and only while the NPC's state index is not
		// 0.
		if (fireTimer.expired() && npc.GetStateIndex() != 0){
			
			// A target is dropped when it is gone, dead or at zero health, or when terrain blocks
			// the line to it; a new one is then searched for.
			if (currentTarget == null  || currentTarget._killed || currentTarget.wasMurdered || currentTarget.health == 0 || !GetLineOfSight(npc.pos,currentTarget.pos)){			
				currentTarget								= null;
				
				for (int i=0;i<npc.nearEntities.Length;i++){
					
					// nearEntities is scanned only up to its first null slot.
					if (npc.nearEntities[i]==null) break;
					if (npc.nearEntities[i].entityTypeID != EntityType.Creature || npc.nearEntities[i].factionID != Faction.Enemy) continue;
					if (!GetLineOfSight(npc.pos,npc.nearEntities[i].pos)) continue;
					
					currentTarget								= (Creature) npc.nearEntities[i];
					// A docile enemy is skipped by clearing the pick and moving on; the loop stops
					// on the first enemy that is not docile.
					if (((CreatureData)currentTarget.data).docile==true)
						currentTarget= null;
					else
						break;
				}			
			}

			if (currentTarget != null){
				
				if(npc.currentAnim.flipX == true){
					muzzlePoint.x = -1.7f;
				}
				else{
					muzzlePoint.x = -4.3f;
				}
				animTimer.reset();
				Fire();
			}
			
			fireTimer.reset();
		}
		// The attack animation outranks the talk animation for 0.528 timer units after each shot.
		if (!animTimer.expired()) 									animation					= FineousNames.AttackAnim;
		
		// Assigning and rewinding only on change keeps a running animation from restarting every
		// frame.
		if(npc.currentAnim != npc.anims[animation]){
			npc.currentAnim = npc.anims[animation];
			npc.currentAnim.rewind();
		}
		 
	}
	 
	public bool GetLineOfSight (Vector2 start, Vector2 end)
	{
		
		Vector2 path							= end-start;
		float mag								= 0;
		Point tile;
		// Any collision along the segment from start to end counts as blocked.
		if(npc.EOSWorld.collisionMap.raycastCollision(start.x,start.y,path.x,path.y,out mag,out tile,CollisionType.None))
			return false;		
		return true;
	}
	
	void Fire(){
		// Shots leave from the NPC's center, shifted by fixed offsets that depend on facing.
		Vector2		spawnPoint					= npc.pos + npc.size/2;
		spawnPoint.y -= 0.05f;
		
		if(npc.currentAnim.flipX == true){
			spawnPoint.x+= 1.1f;
		}
		else{
			spawnPoint.x-= 1.45f;
		}
		
		npc.FireBeam(spawnPoint, currentTarget);
	}

	
	public override void OnActivated (PlayerEntity player)
	{
		
		if (gc.net.IsClient) return;
		// Restarting talkTimer shows the talk animation for the next 10 timer units.
		talkTimer.reset();
	}
	
}
