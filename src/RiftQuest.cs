using System;
using UnityEngine;
using Lidgren.Network;
#pragma warning disable

/// <summary>
/// Quest script that ties a quest to its nearest rift and ends it on the server side. CheckRiftPos
/// accepts a rift only when it is no farther from the owner than the current centre, and moves the
/// centre to it; the Rift-prefixed setters act only when it accepts. The quest fails on death,
/// world change, moving too far from the centre, or being loaded from a save. State and
/// marked-creature changes travel from the server as subject messages that OnReceiveMessage reads.
/// </summary>
[Factory("Quests", "RiftQuest")]
public class RiftQuest : QuestScript
{
	private Reward[] riftRewards;

	private Vector2 riftCenter;

	private ushort riftRange;

	private string markedGUID;

	private double removeFromOwner;

	private ushort startingWorldId;

	public override void OnLoaded(Quest quest)
	{
		if (gc.net.IsClient)
		{
			return;
		}
		// Outside the client, a quest loaded from saved data is failed and removed at once.
		quest.SetState(QuestState.Failed);
		quest.markToRemove = true;
	}

	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		if (quest.State != QuestState.Active)
		{
			return;
		}
		switch (evt)
		{
		case QuestGameEvent.Died:
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
			break;
		case QuestGameEvent.ChangedWorld:
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
			break;
		}
	}

	public override void OnCompleted(Quest quest)
	{
		base.OnCompleted(quest);
		// Rewards are handed out only when the quest ended Complete and rewards were set.
		if (quest.State != QuestState.Complete || riftRewards == null)
		{
			return;
		}
		Reward[] array = riftRewards;
		for (int i = 0; i < array.Length; i++)
		{
			Reward reward = array[i];
			TangibleData tangible = EGame.i.getDatabase().getTangible<TangibleData>(reward.guid);
			// Schematic rewards are learned; other rewards become an item whose charges equal the
			// reward count.
			if (tangible is SchematicData)
			{
				if (quest.owner != null)
				{
					quest.owner.Container.schematicList.Learn(reward.guid, false);
				}
				continue;
			}
			if (quest.owner != null)
			{
				Item item = new Item
				{
					TangibleGUID = reward.guid,
					Charges = reward.count
				};
				quest.owner.Container.AddReward(item);
			}
		}
	}

	public override void OnUpdate(Quest quest)
	{
		if (gc.net.IsClient)
		{
			return;
		}
		// A world ID of 0 counts as unset and is replaced with the owner's current world.
		if (startingWorldId == 0)
		{
			startingWorldId = quest.owner.currentWorld.worldID;
		}
		// Leaving the starting world or moving more than twice the range from the centre fails the
		// quest; a range of 40 fails it beyond 80 units.
		if (quest.owner.currentWorld.worldID != startingWorldId || Vector2.Distance(quest.owner.pos, riftCenter) > (float)riftRange * 2f)
		{
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
		}
	}

	public override bool OnCheckMarked(Quest quest, IEventMarker marker)
	{
		if (quest.State != QuestState.Active)
		{
			return false;
		}
		// Only creatures whose data GUID equals the marked GUID count as marked.
		if (marker as EoSEntity != null)
		{
			EoSEntity eoSEntity = marker as EoSEntity;
			if (eoSEntity.entityTypeID == EntityType.Creature)
			{
				Creature creature = (Creature)eoSEntity;
				if (creature.data.guid == markedGUID)
				{
					return true;
				}
			}
		}
		return false;
	}

	public override void OnReceiveMessage(Quest quest, NetIncomingMessage msg)
	{
        // Type byte 1 carries a marked GUID string and type 0 a state byte, matching the payloads
        // the server-side setters write after their leading byte 4.
        int messageType = msg.ReadByte();
		if (messageType == 1)
		{
			markedGUID = msg.ReadString();
		}
		if (messageType == 0)
		{
			int state = msg.ReadByte();
			quest.SetState((QuestState)state);
		}
	}

	public void RiftSetup(Rift rift, Quest quest)
	{
		if (CheckRiftPos(rift, quest.owner.pos))
		{
			riftCenter = new Vector2(rift.Point.x, rift.Point.y);
			riftRange = rift.Range;
		}
	}

	public void NonRiftSetup(Quest quest, Vector2 center, ushort range)
	{
		riftCenter = center;
		riftRange = range;
	}

	public void UpdateRiftGoal(Rift rift, Quest quest, int whichGoal, string newGoal, bool bCompleted)
	{
		if (CheckRiftPos(rift, quest.owner.pos))
		{
			quest.SetGoalInfo(whichGoal, newGoal, bCompleted);
		}
	}

	public void ForceUpdateGoal(Quest quest, int whichGoal, string newGoal, bool bCompleted = false)
	{
		quest.SetGoalInfo(whichGoal, newGoal, bCompleted);
	}

	public void UpdateRiftState(Rift rift, Quest quest, QuestState newState)
	{
		if (!CheckRiftPos(rift, quest.owner.pos))
		{
			return;
		}
		quest.SetState(newState);
		if (gc.net.IsServer)
		{
			NetOutgoingMessage item = gc.net.CreateMessage(0);
            ((NetBuffer)item).Write((byte)4);
            ((NetBuffer)item).Write((byte)0);
            ((NetBuffer)item).Write((byte)quest.State);
			quest.info.SendSubjectMessage(quest, true, item);
		}
	}

	public void ForceState(Quest quest, QuestState newState)
	{
		quest.SetState(newState);
		if (gc.net.IsServer)
		{
			NetOutgoingMessage item = gc.net.CreateMessage(0);
            ((NetBuffer)item).Write((byte)4);
            ((NetBuffer)item).Write((byte)0);
            ((NetBuffer)item).Write((byte)quest.State);
			quest.info.SendSubjectMessage(quest, true, item);
		}
	}

	public void UpdateRiftRewards(Quest quest, Reward[] newRewards)
	{
		riftRewards = newRewards;
	}

	public void UpdateMarkedGUID(Rift rift, Quest quest, string newGUID)
	{
		if (CheckRiftPos(rift, quest.owner.pos))
		{
			markedGUID = newGUID;
			if (gc.net.IsServer)
			{
				NetOutgoingMessage netOutgoingMessage = gc.net.CreateMessage(0);
                ((NetBuffer)netOutgoingMessage).Write((byte)4);
                ((NetBuffer)netOutgoingMessage).Write((byte)1);
                ((NetBuffer)netOutgoingMessage).Write(newGUID);
				quest.info.SendSubjectMessage(quest, true, netOutgoingMessage);
			}
		}
	}

	/// <summary>
	/// Accepts the rift when it is at least as close to the player as the current centre and then
	/// moves the centre to it; with the player at (100,100) and the centre at (0,0), 141 units
	/// away, a rift at (120,100), 20 units away, is accepted.
	/// </summary>
	private bool CheckRiftPos(Rift rift, Vector2 playerPos)
	{
		Vector2 vector = new Vector2(rift.Point.x, rift.Point.y);
		if (Vector2.Distance(playerPos, vector) > Vector2.Distance(playerPos, riftCenter))
		{
			return false;
		}
		riftCenter = vector;
		return true;
	}
}
