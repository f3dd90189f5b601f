/*
 * A fire creature that explodes. On the server it starts in wander, with a global state that
 * reacts to contact and damage. It reads its speed, daze and effect settings from creature data
 * and caches its fire sound. Update refreshes the aggro target list once a second, and KillMe uses
 * that list: on the server it broadcasts a Detonate message, then it shows a blast indicator,
 * damages player-faction targets within damageRange and kills the entity. Clients run KillMe when
 * the message arrives, and being murdered also detonates it.
 */
using UnityEngine;
using Jurassic;
using Lidgren.Network;

[Factory("Creatures", "FireSphere")]
public class FireSphere : BaseCreature
{
	public Timer applyEffectTimer = new Timer(4);
	/// <summary>
	/// Written by the attack state's collideTerrain and read by its doExecute.
	/// </summary>
	public TraceResult lastTrace;
	
	public Timer dazedTimer = new Timer(1.5f);
	public Timer blinkTime = new Timer(8f);
	public bool blinkerOn = false;
	public bool friendlyBlink = false;
	
	/// <summary>
	/// x and y are the lower and upper bounds for a random max speed.
	/// </summary>
	public Vector2 dazedSpeedRange = Vector2.zero;
	public Vector2 pursuteSpeedRange = Vector2.zero;
	
	/// <summary>
	/// Seconds of wall contact gathered in the attack state; reset each time that state is entered.
	/// </summary>
	public float wallGrindTime;
	
	public float dazedTime;
	
	public string effectUsed = string.Empty;
	
	public FireSphere myEntity;
	
	public Timer soundCoolDown = new Timer (1);
	public Timer flySoundCoolDown = new Timer (2);
	public Timer aggroListUpdate = new Timer (1);
	
	/// <summary>
	/// Stays null until the first refresh, and until then KillMe deals no damage. Because it
	/// refreshes once a second, the list can be up to a second old.
	/// </summary>
	AggroTarget[] arrayAggroTargets;
	
	/// <summary>
	/// Radius used both for the blast indicator and for the damage check.
	/// </summary>
	public int damageRange = 8;
	
	SoundData fireSound;
	
	public override void BaseCreature_OnInit()
	{
		scriptedEntity.useNaviator = true;
		
		targetEntityTypeID = (int)EntityType.Player;
		targetFactionID = (int)Faction.Player;
		
		//Layer creature, so it interracts with the foreground
		scriptedEntity.mask = CollisionType.B;
		scriptedEntity.checkAgaints = CollisionType.Both;
		
		scriptedEntity.bounciness = 2.0f;
		scriptedEntity.minBouceVelocity = 1.0f;
		scriptedEntity.ignoreGravity = true;
		
		// Only the server runs the state machine; clients act on the messages it sends.
		if(!gc.net.IsClient)
		{
			FSM.ChangeState(FireSphereWander.i);
			FSM.SetGlobalState(FireSphereGlobalShock.i);
		}
		
		CustomTangibleLoad();
		
		scriptedEntity.nav.mass = 5.0f;
		scriptedEntity.nav.maxSpeed = 2.0f;
		
		// The sound is looked up only when the data names one; otherwise fireSound stays null and
		// PlayDetonate does nothing.
		if(CreatureData.fireSound != string.Empty)
		{
			fireSound = EGame.i.getDatabase().getTangible<SoundData>(CreatureData.fireSound);
		}
	}
	
	public override void BaseCreature_Update()
	{
		
		if(aggroListUpdate.expired())
		{
			arrayAggroTargets = GetAggroTargets();
			aggroListUpdate.reset();
		}
		
	}
	
	public override void BaseCreature_OnMurdered(Entity murderer)
	{
		KillMe();
	}
	
	public enum FireSphereEvent
	{
		Detonate,
	}
	
	//Renamed because there may be a BaseEntity_OnReceiveMessage that calls BaseCreature_OnReceiveMessage.
	//This is because I removed Entity.ReceiveMessage because it was not doing anything, and I expect that there may be a future issue if this was removed and not renamed. May as well do it properly.
	public override void BaseCreature_OnReceiveMessage (Lidgren.Network.NetIncomingMessage msg)
	{
		// The message carries one byte, and Detonate is its only value.
		FireSphereEvent evt = (FireSphereEvent) msg.ReadByte();
		
		
		//For the Caller
		if(evt == FireSphereEvent.Detonate)
		{
			KillMe();
		}
	}
	
	public void KillMe()
	{
		// The server relays Detonate before acting, so clients run the same KillMe. A client is
		// not the server, so it does not send the message again.
		if(gc.net.IsServer)
		{
			NetOutgoingMessage msg = gc.net.CreateMessage((int)NetChannel.Entities);
			
			msg.Write((byte)FireSphereEvent.Detonate);
			
			SendMessage(msg);
		}
		
		BlastIndicator.SetIndicator(damageRange, scriptedEntity.pos.x,scriptedEntity.pos.y, (EdgeDynamicWorld)scriptedEntity.currentWorld, (int)DamageType.Explosive);
		
		if(arrayAggroTargets != null)
		{
			foreach(AggroTarget agg in arrayAggroTargets)
			{
				if(agg.target == null)
				{
					continue;
				}
				
				// Targets must be closer than damageRange and in the player faction, so a target
				// 7.9 away is hit and one at 8.0 is not. Placeables (UID not -1) take contact
				// damage only when targetable and when that damage is non-zero; other targets take
				// attack damage if they have an EoSEntity.
				if(Vector2.Distance(agg.target.GetPosition(), scriptedEntity.GetPosition()) < damageRange && agg.target.GetFactionID() == (int)Faction.Player)
				{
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
		
		// Killing comes last, so the position used for the indicator and the range check is still
		// the live one.
		scriptedEntity.kill();
	}
	
	public void CustomTangibleLoad()
	{
		//Read the Custom Data from the Creature
		CreatureData.customData.getVector2("DazedSpeedRange", out dazedSpeedRange, new Vector2(4f, 10f));
		CreatureData.customData.getFloat("DazedTime", out dazedTime, 1.5f);
		CreatureData.customData.getVector2("PursuitSpeedRange", out pursuteSpeedRange, new Vector2(5f, 9f));
		CreatureData.customData.getString("FireEffect", out effectUsed, "CluckyFire");
	}
	
	public void PlayDetonate()
	{
		if(fireSound != null)
		{
			gc.system.sound.Play(fireSound, scriptedEntity.pos);
		}
	}
	
}
