/*
 * A behaviour for a hovering bomb: with gravity off it idles until its lifetime ends or health
 * hits 0, then shows an explosion, breaks background tiles in a square around it and damages
 * nearby players and creatures, and is killed one second later. Tile breaking and damage run only
 * when not a client. The server then sends the list of broken tiles, and clients apply it in
 * OnReceiveMessage and hide the bomb.
 */
using System;
using Lidgren.Network;
using UnityEngine;
using System.Collections.Generic;
[FactoryAttribute("Deployables", "BackgroundBomb")]
public class DeployableBackgroundBomb : ScriptedEntityBehaviour
{
	private Deployable deployable;
	/// <summary>
	/// False while armed; true after exploding, while the one-second delay before kill runs.
	/// </summary>
	private bool unDeploy = false;
	private Timer myLifeTime = new Timer(0);

	/// <summary>
	/// These defaults are replaced in init (50, 50 and 1 when the data has no value).
	/// </summary>
	private int breakChance = 1;
	private int dropChance = 1;
	private int breakRange = 1;
	System.Random localRandom = new System.Random();
	
	public DeployableBackgroundBomb()
	{
		
	}
	
	
	public override void init()
	{
		
		deployable = (Deployable)scriptedEntity;
		DeployableData data = (DeployableData)deployable.data;
		deployable.health = data.health;
		myLifeTime.set(data.lifeTime);
		deployable.nearEntityRange = data.nearEntityRange;

		// Chances are percentages compared against a roll of 0 to 99.
		data.customData.getInt("breakChance", out breakChance,50);
		data.customData.getInt("dropChance", out dropChance,50);
		data.customData.getInt("breakRange", out breakRange,1);
		deployable.ignoreGravity = true;
		
		base.init();
	}

	public override void update()
	{
		if (!unDeploy)
		{
			// Forced every frame while armed.
			deployable.SetAnimation("idle");
			
			if (myLifeTime.expired() || deployable.health == 0)
			{
				deployable.SetAnimation("close");
				deployable.currentAnim.rewind();
				unDeploy = true;
				// The lifetime timer is reused as the delay before kill.
				myLifeTime.set(1);

				AnimationEffect explosion = new AnimationEffect(deployable.pos.x + deployable.size.x/2, deployable.pos.y + deployable.size.y/2 ,
				                                                "DUEBokana23",
				                                                341, 341, 0.066f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 },false);
				deployable.currentWorld.spriteEffects.addEffect(EffectDepth.NoLight, explosion);
		
				BlastIndicator.SetIndicator(breakRange, (int)(deployable.pos.x + deployable.size.x/2), (int)(deployable.pos.y + deployable.size.y/2), deployable.EOSWorld);

				if (!gc.net.IsClient)
				{
					// Square of side 2×breakRange+1 centred on pos+1, e.g. breakRange 1 covers 3×3
					// = 9 tiles.
					int pX = (int)deployable.pos.x+1;
					int pY = (int)deployable.pos.y+1;
					
					List<Point> updates = new List<Point>();
					for (int x = pX-breakRange;x < (pX+breakRange+1);x++)
					{
						for (int y = pY-breakRange;y < (pY+breakRange+1);y++)
						{
							// The centre tile is always tried and others on a breakChance roll,
							// but only where the foreground is empty.
							if ((x == pX && y == pY) || localRandom.Next(0,100) < breakChance)
								if ((int)deployable.EOSWorld.GetForeground(x,y) == (int)TerrainType.Empty)
								{
									// Whether the broken tile drops something is rolled separately
									// for each tile.
									deployable.EOSWorld.BackgroundBomb((localRandom.Next(0,100) < dropChance), x, y, true);
									updates.Add(new Point(x,y));
								}
						}
					}
					if (gc.net.IsServer)
					{
						NetOutgoingMessage msg = gc.net.CreateMessage((int)NetMessageType.ReceiveData);
						msg.Write((byte)DeployableMsgType.BreakTileMsg);	// Message Type
						// Count is one byte and each coordinate a short, matching the reads in
						// OnReceiveMessage.
						msg.Write((byte)updates.Count);
						for (int i=0;i<updates.Count;i++)
						{
							msg.Write((short)updates[i].x);
							msg.Write((short)updates[i].y);
						}
						
						deployable.SendMessage(msg, true);
					}
					// Fills nearEntities, whose used entries end at the first null.
					deployable.EOSWorld.getEntitiesInRange(deployable.pos,deployable.nearEntityRange, null, ref deployable.nearEntities);
					for (int i=0;i<deployable.nearEntities.Length;i++)
					{
						if (deployable.nearEntities[i] == null) break;
						// Each player and creature in range takes damage between 10 and its own
						// max health.
						if (deployable.nearEntities[i].entityTypeID == (int)EntityType.Player)
						{
							((PlayerEntity)deployable.nearEntities[i]).receiveDamage(DamageType.Kinetic, localRandom.Range(10, deployable.nearEntities[i].maxHealth),deployable,DamageInfo.None);
						}
						if (deployable.nearEntities[i].entityTypeID == (int)EntityType.Creature)
						{
							((EoSEntity)deployable.nearEntities[i]).receiveDamage(DamageType.Kinetic, localRandom.Range(10, deployable.nearEntities[i].maxHealth),deployable,DamageInfo.None);
						}
					}
				}
			}
			// While armed, and on the explosion frame, base.update is skipped.
			return;
		}
		else
		{
			if (myLifeTime.expired())
			{
				deployable.kill();
			}
		}
		base.update();
	}

	public override void OnReceiveMessage (NetIncomingMessage msg)
	{
		//--3 = deployables messages, 4~255 deployable types specific messages
		if (msg.LengthBytes == 0 || msg.PositionInBytes > msg.LengthBytes) return;

		// Deployable has already read its own tag; this byte selects the bomb's own message.
		byte msgType = msg.ReadByte();
		switch (msgType)
		{
		case (byte)DeployableMsgType.BreakTileMsg: //--client
			//--server tells us to break tiles
			byte numTileToBreak = msg.ReadByte();
			int x = 0;
			int y = 0;
			for (int i=0;i<numTileToBreak;i++)
			{
				x = msg.ReadInt16();
				y = msg.ReadInt16();
				// Clients pass false for the drop and final flags, unlike the server's call.
				deployable.EOSWorld.BackgroundBomb(false, x ,y, false);
			}
			deployable.visible = false;	//Lets not break this one.... but hide it.
			break;
		}
	}

	private void DebugShowFullMsg(byte[] bArray)
	{
		string debugString = String.Empty;
		for (int i=0;i<bArray.Length;i++)
		{
			debugString += String.Format("{0:X} | ",bArray[i]);
		}
	}
}
