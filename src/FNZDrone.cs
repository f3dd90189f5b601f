using UnityEngine;
using Jurassic;
using Lidgren.Network;

[Factory("Creatures", "FNZDrone")]
public class FNZDrone : BaseCreature
{
	private AnimationEffect PulseEffect;

	public Timer fireTimer = new Timer(1.5f);
	
	public int aoeDistance = 7;
	
	public Timer PulseTime = new Timer(0.5f);
	
	public Timer MovementShake = new Timer(1.5f);
	
	public Timer moveLoopDelay = new Timer(1.0);
	
	public override void BaseCreature_OnInit()
	{
		scriptedEntity.useNaviator = true;
		
		targetFactionID = (int)Faction.Player;
		
		//Layer creature, so it interracts with the foreground
		scriptedEntity.mask = CollisionType.B;
		scriptedEntity.checkAgaints = CollisionType.Both;
		
		scriptedEntity.bounciness = 1.2f;
		scriptedEntity.minBouceVelocity = 0.1f;
		scriptedEntity.ignoreGravity = true;
		
		scriptedEntity.nav.mass = 5.0f;
		scriptedEntity.nav.maxSpeed = 2.0f;
		
		// Clients never run the state machine; only the server starts it in wander.
		if(!gc.net.IsClient)
		{
			FSM.ChangeState(FNZDroneWander.i);
		}
		
	}
	
	public override void BaseCreature_Update()
	{
		// The timer is reset and then paused, so this fires once and only fires again if something
		// unpauses the timer.
		if(moveLoopDelay.expired())
		{
			moveLoopDelay.reset();
			moveLoopDelay.pause();
			
			//Before the onAnimation Loop ends, the loop sound cuts off because it doesn't receive a nice relayed message..
			//Does it try to Stop? Does it still "Loop?" not certain.
			PlayLoop("MoveLoop");
		}
	}
	
	public override void BaseCreature_onKill()
	{
		PlaySound("Death", true);
	}
	
	public override void BaseCreature_recieveDamage (DamageType damageType, int amount, Entity from)
	{
		PlaySound("Hurt", true);
	}
	
	public enum FNZDroneEvent
	{
		Pulse,
	}
	
	//Renamed because there may be a BaseEntity_OnReceiveMessage that calls BaseCreature_OnReceiveMessage.
	//This is because I removed Entity.ReceiveMessage because it was not doing anything, and I expect that there may be a future issue if this was removed and not renamed. May as well do it properly.
	public override void BaseCreature_OnReceiveMessage (Lidgren.Network.NetIncomingMessage msg)
	{
		// The first byte is the event id, written as a single byte by AoEPulseFX.
		FNZDroneEvent evt = (FNZDroneEvent) msg.ReadByte();
		
		
		//for Everyone
		if(evt == FNZDroneEvent.Pulse)
		{
			AoEPulseFX();
		}
	}
	
	public void AoEPulseFX()
	{
		// Only the server broadcasts. Clients reach this method from the received message with
		// IsServer false, so the pulse is never sent back.
		if(gc.net.IsServer)
		{
			NetOutgoingMessage msg = gc.net.CreateMessage((int)NetChannel.Entities);
			
			msg.Write((byte)FNZDroneEvent.Pulse);
			
			SendMessage(msg);
		}
		
		// The effect is anchored at half the entity size, its centre, and shows frames 0 to 5 at
		// 0.1 s each, about 0.6 s in total.
		PulseEffect = new AnimationEffect(scriptedEntity.size.x/2, scriptedEntity.size.y/2, "FNZDronePulse", 224, 64, 0.1f, new int[] {0,1,2,3,4,5});
		
		scriptedEntity.effects.addEffect(EffectDepth.Last,PulseEffect);
	}
	
	/// <summary>
	/// Plays the pulse visuals and sound, then damages aggro targets of the player faction that lie
	/// within aoeDistance.
	/// </summary>
	public void AoEPulse()
	{
		
		AoEPulseFX();
		
		PlaySound("Pulse", true);
		
		AggroTarget[] arrayAggroTargets =  GetAggroTargets();
		foreach(AggroTarget agg in arrayAggroTargets)
		{
			if(agg.target == null)
			{
				continue;
			}
			
			// The test is strict, so a target exactly 7 units away is not hit.
			if(Vector2.Distance(agg.target.GetPosition(), scriptedEntity.GetPosition()) < aoeDistance && agg.target.GetFactionID() == (int)Faction.Player)
			{
				// A target with a placeable UID takes placeable damage, and only when
				// contactPlaceableDamage is non-zero. A UID of -1 takes creature attack damage.
				if(agg.target.GetPlaceableUID() != -1)
				{
					if(agg.target.IsTargetable() && agg.target.GetFactionID() == targetFactionID && CreatureData.contactPlaceableDamage != 0)
					{
						Placeable target = (Placeable)(object)agg.target;
						
						target.receiveDamage(CreatureData.contactPlaceableDamageType, CreatureData.contactPlaceableDamage , scriptedEntity, true);
					}
				}else{
					
					if(agg.target.GetEoSEntity() != null)
					{
						EoSEntity target = (EoSEntity)(object)agg.target;
						
						target.receiveDamage(CreatureData.attackDamageType, CreatureData.attackDamage , scriptedEntity);
					}
				}
			}
		}
	}
}
