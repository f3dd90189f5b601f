/*
 * Represents one rift in a dynamic world: a circular area around a tile point with a radius, a
 * countdown and a phase, driven by a pluggable behaviour script. CreateRift builds it from
 * database data and a behaviour from the rift factory. Created then sets the range and lifetime
 * and queues the script's OnCreate on the main thread. Adding, Update and Removing forward to the
 * script, draw the ring effect, tick the timer and hand out rewards. The server is authoritative:
 * setters for time, phase, circle visibility and secondary goals broadcast subject messages when
 * values change, and ReceivePacket applies them on clients. Removal can chain into a follow-up
 * rift chosen by win or loss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Lidgren.Network;

using UnityEngine;

public class Rift : INetworkSubject
{
	private NetworkSubjectInfo _info = new NetworkSubjectInfo();
	public NetworkSubjectInfo info { get { return _info; } }

	public CustomData customData = new CustomData();
	/// <summary>
	/// Shared by all rifts for SafeSpawn's random directions and radii.
	/// </summary>
	public static System.Random random = new System.Random();

	private ushort x;
	private ushort y;
	/// <summary>
	/// Radius in tiles. The Range setter caps it at 64, but Created assigns spawnSize directly
	/// without that cap.
	/// </summary>
	ushort range;
	int phase = 1;

	public event OnRiftEnded onRiftEnded;

	SpriteEffectManager spriteEffects;
	public double timeLeft;	//seconds
	public bool lockTiles;
    bool showCircle;
    
	public EdgeDynamicWorld world;
	public RiftData riftData;
	public bool spawnChest = true;
	/// <summary>
	/// Written by Remove just before the rift is removed, and read by Removing to fire onRiftEnded
	/// and decide on loot.
	/// </summary>
	bool wasWon;
	RiftBehaviour script;
	/// <summary>
	/// Creatures whose exit from the circle is reported to them by creature_onEntityEvent.
	/// </summary>
	List<Creature> registeredCreatures = new List<Creature>();
	public AnimationEffect riftRing;
	/// <summary>
	/// Outcome passed to Remove when the timer runs out on a non-client.
	/// </summary>
	public bool winOnTimeOut;
    double lastGoalUpdate;
    string secondaryGoal = string.Empty;
    bool secondaryComplete;
    /// <summary>
    /// Scratch vector reused by IsBlockingFormation for the offset from the rift point.
    /// </summary>
    Vector2 comparedRange = Vector2.zero;

	public Rift()
	{
		info.networkScope = NetworkScope.Sector;
		spriteEffects = new SpriteEffectManager();
	}

	public float TimeLeft
	{
		get
		{
			return (float)timeLeft;
		}
	}
    
    public bool ShowCircle
    {
        get
        {
            return showCircle;
        }
        set
        {
            Debug.Log("SET SHOW CIRCLE");

            // The ring only exists after Adding with a nonzero range; until then, only the stored
            // flag changes, and Adding applies it when it builds the ring.
            if(riftRing != null)
            {
                riftRing.visible = value;
            }

            // Only the server broadcasts, and only on a change, so a client applying a received
            // ShowCircle message does not send one back.
            if(gc.net.IsServer && showCircle != value)
            {
                var message = gc.net.CreateMessage(1);
                if(value)
                {
                    message.Write((byte)RiftMessage.ShowCircle);
                }
                else
                {
                    message.Write((byte)RiftMessage.HideCircle);
                }
                info.SendSubjectMessage(this, true, message);
            }

            showCircle = value;
        }
    }

	public Point Point
	{
		get
		{
			return new Point(x, y);
		}
		set
		{
			// Coordinates are cast to ushort. Nothing happens unless the point changes; then the
			// subject position is updated, the script gets OnMove, and the server pushes a subject
			// update.
			if(x != value.x || y != value.y)
			{
				x = (ushort)value.x;
				y = (ushort)value.y;
				info.position = new Vector2(x, y);
				Move();
				if (gc.net.IsServer)
				{
					info.SendSubjectUpdated(this);
				}
			}
		}
	}

	public ushort Range
	{
		get
		{
			return range;
		}
		set
		{
			// For example, setting 100 stores 64. Move runs only when the stored value actually
			// changes.
			if (value > 64)
			{
				value = 64;
			}
			if (range != value)
			{
				range = value;
				Move();
			}
		}
	}

	public string Name
	{
		get
		{
            // Name falls back from the script's name, to the data name when non-empty, to the data
            // GUID.
            if (script != null && script.GetName() != null)
            {
                return script.GetName();
            }
            if (riftData.name != string.Empty)
            {
                return riftData.name;
            }
			return riftData.guid;
		}
	}

	public int Phase
	{
		get
		{
			return phase;
		}
	}

	public string Time
	{
		get
		{
			// Formats hours and minutes of the remaining time, so 360 seconds reads "00:06".
			var t = TimeSpan.FromSeconds(timeLeft);
            DateTime dt = DateTime.Today.Add(t);
            return dt.ToString("HH:mm");
		}
	}

	public RiftBehaviour Script
	{
		get
		{
			return script;
		}
	}

	public virtual byte SubjectTypeID
	{
		get { return (byte)NetSubjects.Rift; }
	}

    public int SubjectChannelID
    {
        get { return 1; }
    }

	public void SetTimeLeft(float timeLeft)
	{
		// The broadcast value is the float argument, and clients read it back with ReadSingle.
		if (gc.net.IsServer && this.timeLeft != timeLeft)
		{
			var message = gc.net.CreateMessage(5);
			message.Write((byte)RiftMessage.TimeUpdate);
			message.Write(timeLeft);
			info.SendSubjectMessage(this, true, message);
		}
		this.timeLeft = timeLeft;
	}

	public void SetPhase(int phase)
	{
		if(gc.net.IsServer && this.phase != phase)
		{
			var message = gc.net.CreateMessage(2);
			message.Write((byte)RiftMessage.PhaseUpdate);
			// Phase travels as a single byte, so clients see it modulo 256.
			message.Write((byte)phase);
			info.SendSubjectMessage(this, true, message);

		}
		this.phase = phase;
	}

	/// <summary>
	/// Returns null when the GUID is not in the database or the factory produces no behaviour for
	/// it.
	/// </summary>
	public static Rift CreateRift(EdgeDynamicWorld world, string riftGUID, ushort x, ushort y)
	{
		RiftData riftData = EGame.i.getDatabase().getTangible<RiftData>(riftGUID);
		if (riftData == null)
		{
			return null;
		}

		RiftBehaviour script = null;
		EGame.i.getRiftFactory().Create(riftData.behaviour, out script);
		if(script == null)
		{
			return null;
		}

		// Fields are assigned directly rather than through Point, so no OnMove or network update
		// fires before Created.
		Rift rift = new Rift();
		rift.x = x;
		rift.y = y;
		rift.riftData = riftData;
		rift.world = world;
		rift.script = script;
		rift.script.rift = rift;
		rift.Created();

		return rift;
	}

	public void RegisterCreature(Creature creature)
	{
		if (!registeredCreatures.Contains(creature))
		{
			registeredCreatures.Add(creature);
			creature.onEntityEvent += creature_onEntityEvent;
		}
	}

	bool creature_onEntityEvent(Entity entity, EntityEvent evt, object parameter)
	{
		if (evt == EntityEvent.kill)
		{
			UnregisterCreature(entity as Creature);
		}
		else if (evt == EntityEvent.update)
		{
			// Both checks use squared distances; with a range of 40, the threshold is 1600. An
			// exit is reported only on the update where the current position is outside and the
			// previous one was inside.
			if ((entity.pos - new Vector2(x, y)).sqrMagnitude > (Range * Range))
			{
				//walked out of rift
				if ((entity.last - new Vector2(x, y)).sqrMagnitude < (Range * Range))
				{
					//just exited, never want to come back
					(entity as Creature).OnDidExitOwnerRift(this);
				}
			}
		}
		// Always returns true, whatever the event.
		return true;
	}

	/// <summary>
	/// Only removes the creature from the list; the handler subscribed in RegisterCreature stays
	/// attached.
	/// </summary>
	public void UnregisterCreature(Creature creature)
	{
		if (registeredCreatures.Contains(creature))
		{
			registeredCreatures.Remove(creature);
		}
	}

	public void Created()
	{
		if(riftData == null)
		{
			return;
		}

		// Assigned directly, so neither the 64 cap nor OnMove applies here.
		range = (ushort)riftData.spawnSize;
		
		// A nonzero timeLeft set before Created is kept; only zero is replaced by the data's
		// maxLifetime.
		if(timeLeft == 0)
		{
			timeLeft = riftData.maxLifetime;
		}

        info.position = new Vector2(x, y);
        info.worldID = world.worldID;
		if (gc.net.IsServer)
		{
			info.SendSubjectUpdated(this);
		}


		//use thread events to call OnCreate on script to allow
		//for cross script communication
		ThreadEvents.AddThreadMessage(Threads.Main,
				(ThreadMessage msg) =>
				{
					if (script != null)
					{
						script.OnCreate();
					}
				});
	}

	public void Adding()
	{
		if (script != null)
		{
			script.OnAdd();
		}

		if (range != 0)
		{
			//init spriteStuff
			riftRing = new AnimationEffect(0, 0, "Rift_Circle", 512, 512, 0.08f, new int[] { 0, 1, 2, 3 }, true);
			// range / 10 is integer division, so a range of 40 or 45 both give a scale of 4.2, and
			// a range under 10 gives 0.2.
			riftRing.anim.scaleRatio = (range / 10) + 0.2f;
			riftRing.pos = Vector2.zero;
			riftRing.loop = true;
			riftRing.visible = showCircle;
			spriteEffects.addEffect(EffectDepth.First, riftRing);
		}
	}

	public void Removing()
	{
		//handle rewards
		if (onRiftEnded != null)
		{
			// Listeners hear the outcome before loot is handed out and before the script's
			// OnRemove.
			onRiftEnded(this, wasWon);
		}

		if (wasWon && riftData.nestedLootList != null && riftData.nestedLootList.Length > 0)
		{
			// Only up to 64 entities are gathered. The search radius is at least 50 even for small
			// rifts.
			Entity[] entities = new Entity[64];
			int nearbyEntities = world.getEntitiesInRange(new Vector2(x, y), Mathf.Max(range,50), null, ref entities);
			for (int i = 0; i < nearbyEntities; ++i)
			{
				if (entities[i] == null)
				{
					continue;
				}
				if (entities[i]._killed)
				{
					continue;
				}
				if (entities[i].entityTypeID != (byte)EntityType.Player)
				{
					continue;
				}

				PlayerEntity player = (PlayerEntity)entities[i];
				if (player.Death.Incapped || player.Death.Downed)
				{
					continue;
				}

				// Each eligible player gets a separate draw from every nested table, at that
				// entry's quantity.
				for (int j = 0; j < riftData.nestedLootList.Length; ++j)
				{
					NestedLootTableData nestedLootTable = EGame.i.getDatabase().getTangible<NestedLootTableData>(riftData.nestedLootList[j].tableGUID);
					if(nestedLootTable != null)
					{
						List<Item> results = nestedLootTable.getLoot(riftData.nestedLootList[j].quantity, 0.0f);
						if(results != null)
						{
							player.Container.AddRewards(results);
						}
					}
				}
			}
		}

		if (script != null)
		{
			script.OnRemove();
		}

		if (riftRing != null)
        {
            riftRing.done = true;
        }
	}

	public void Remove(bool win = true)
	{
		// Any chained rift is created at this rift's point before this one is removed.
		CheckChainRifts(win);
		wasWon = win;
		world.riftManager.RemoveRift(this);
	}

	private void CheckChainRifts(bool win)
	{
		string riftGUID = string.Empty;
		if (win)
		{
			riftGUID = riftData.chainSuccess;
		}
		else
		{
			riftGUID = riftData.chainFailure;
		}

		// An empty GUID means no chain; RiftData defaults both chain fields to empty.
		if (riftGUID != string.Empty)
		{
			Rift rift = world.riftManager.CreateRift(riftGUID, (ushort)Point.x, (ushort)Point.y);
		}
	}

	private void Move()
	{
		if (script != null)
		{
			script.OnMove();
		}
	}

	public void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
	{
		switch(eventType)
		{
			case SubjectEvent.Add:
				// Field order and types here must match the Add branch of ReceivePacket: x, y,
				// world ID, data ID, timeLeft as double, phase as int, then custom data.
				evt.message.Write(x);
				evt.message.Write(y);
				evt.message.Write(world.worldID);
				evt.message.Write(riftData.uniqueID);
				evt.message.Write(timeLeft);
				evt.message.Write(phase);
				customData.Send((NetOutgoingMessage)evt.message);
				break;
			case SubjectEvent.Remove:

				break;
			case SubjectEvent.Update:

				break;
		}
	}

	public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
	{
		switch (eventType)
		{
			case SubjectEvent.Add:
				x = evt.message.ReadUInt16();
				y = evt.message.ReadUInt16();
				// The world ID is read as a UInt16 and the data ID as a UInt32.
				world = EGame.i.getWorldByID(evt.message.ReadUInt16()) as EdgeDynamicWorld;
                riftData = EGame.i.getDatabase().getTangible<RiftData>(evt.message.ReadUInt32());
				if (riftData != null)
				{
					// When the data ID is unknown, both riftData and script stay unset on this
					// client.
					EGame.i.getRiftFactory().Create(riftData.behaviour, out script);
				}
				timeLeft = evt.message.ReadDouble();
				phase = evt.message.ReadInt32();
				customData.Receive((NetIncomingMessage)evt.message);
				if (script != null)
				{
					script.rift = this;
				}
				break;
			case SubjectEvent.Remove:

				break;
			case SubjectEvent.Update:

				break;
			case SubjectEvent.Message:
				// Each server message starts with a RiftMessage byte followed by that message's
				// payload.
				RiftMessage riftMessage = (RiftMessage)evt.message.ReadByte();
				switch (riftMessage)
				{
					case RiftMessage.ShowCircle:
						ShowCircle = true;
						break;
					case RiftMessage.HideCircle:
						ShowCircle = false;
						break;
					case RiftMessage.TimeUpdate:
						timeLeft = evt.message.ReadSingle();
						break;
					case RiftMessage.PhaseUpdate:
						phase = evt.message.ReadByte();
						break;
                    case RiftMessage.SecondaryGoal:
                        secondaryComplete = evt.message.ReadBoolean();
                        secondaryGoal = evt.message.ReadString();
                        break;
				}
				break;
		}
	}

	public void OnDisconnected()
	{
   
	}

	public void AddEffect(EffectDepth depth, SpriteEffect effect)
	{
		spriteEffects.addEffect(depth, effect);
	}

	public void DrawSprites(EffectDepth depth)
	{
		spriteEffects.draw(depth);
	}

	public void PreSave()
	{
		// timeLeft and phase are persisted through customData, which is also sent in the Add
		// packet.
		customData.set("timeLeft", timeLeft);
		customData.set("phase", phase);
		if (script != null)
		{
			script.OnPreSave();
		}
	}

	public void PostLoad()
	{
		// Restores the values stored by PreSave before the script loads its own data.
		customData.get("timeLeft", out timeLeft);
		customData.get("phase", out phase);
		if (script != null)
		{
			script.OnPostLoad();
		}
	}

    public void UpdateSecondaryGoals(string s, bool b)
    {
        if (gc.net.IsServer)
        {
            // Broadcasts completion then text, matching the read order in ReceivePacket. Only on a
            // change, so an unchanged call sends nothing.
            if (s != secondaryGoal || b != secondaryComplete)
            {
                var message = gc.net.CreateMessage(1);
                message.Write((byte)RiftMessage.SecondaryGoal);
                message.Write(b);
                message.Write(s);
                info.SendSubjectMessage(this, true, message);
            }
         
        }
        secondaryGoal = s;
        secondaryComplete = b;
    }

	public void Update()
	{
		// Effects are drawn relative to the rift point.
		spriteEffects.objectSpaceOffset = new Vector2(x, y);
		spriteEffects.update();

		timeLeft -= UnityEngine.Time.deltaTime;

        // Only non-clients end the rift on timeout; clients just keep counting down locally.
        if(!gc.net.IsClient && timeLeft <= 0.0)
		{
			Remove(winOnTimeOut);
		}

		if (script != null)
		{
			script.OnUpdate();
		}

        // Resets lastGoalUpdate to the current timeLeft at first use and after each second of
        // countdown.
        if(lastGoalUpdate == 0.0f || lastGoalUpdate - timeLeft > 1.0f)
        {
            lastGoalUpdate = timeLeft;
        }
	}

	public bool IsBlockingFormation(ushort _x, ushort _y)
	{
		if(!lockTiles)
		{
			return false;
		}

		// A zero range never blocks, even with lockTiles set.
		if (range == 0)
		{
			return false;
		}

        comparedRange.x = Point.x - _x;
        comparedRange.y = Point.y - _y;
		// Strict comparison, so a tile at exactly Range from the point is not blocked.
		if((comparedRange).sqrMagnitude < (Range * Range))
		{
			return true;
		}
		return false;
	}

    public Creature SafeSpawn(string creatureGUID, float minRadius, float maxRadius, float startX = 0, float startY = 0)
    {
        // A start of exactly (0,0) cannot be requested: it is treated as unspecified and replaced
        // by the rift point shifted by (-2.5, -3.5).
        Vector2 start = new Vector2(startX, startY);
        Vector2 spawnSpot = Vector2.zero;

        //defaults to the rift center if no start specified
        if (start == Vector2.zero)
		{
			start = new Vector2(Point.x - 2.5f, Point.y - 3.5f);
        }

        int attempts = 0;
        bool valid = false;

        CreatureData data = EGame.i.getDatabase().getTangible<CreatureData>(creatureGUID);
        if (data == null)
            return null;
        // At most 10 random spots are tried, each at a random direction and a distance between
        // minRadius and maxRadius from the start.
        while (!valid && attempts < 10)
        {
            attempts++;
            spawnSpot = start + (RandomExtensions.Direction(random) * RandomExtensions.Range(random, minRadius, maxRadius));

            // GetValidSpawn takes the spot by reference, so the spot passed to the factory is
            // whatever it leaves there.
            if(world.GetValidSpawn(ref spawnSpot, data.size, false))
			{
				valid = true;
			}
        }

        if (!valid)
            return null;

        Creature c = EGame.i.getCreatureFactory().Create(data, world, spawnSpot.x, spawnSpot.y, false);

        return c;
    }
}
