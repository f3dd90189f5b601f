/*
 * Runs a stage where players destroy nest placeables that keep spawning creatures, then kill the
 * creatures left behind. On the host, OnUpdate spawns creatures from each named placeable on a
 * timer while targets remain. Once targets reaches zero, it checks for survivors and advances when
 * none are left. OnGameEvent lowers targets for each destroyed nest, and CheckActiveTargets
 * recounts them from the world on activation and wake. Both counts reach clients through the state
 * packet.
 */
using UnityEngine;

using Lidgren.Network;

[Factory("PredefinedEvents","EventNestSpawners")]
[PEStageField("targetName",PredefinedEventFieldType.StringField,true,"The 'nameTag' of the placeables that needs to be destroyed.")]
[PEStageField("targetGUID",PredefinedEventFieldType.StringField,true,"The placeable GUID of the placeable that needs to be destroyed.")]
[PEStageField("totalTargets",PredefinedEventFieldType.IntField,true,"The total amount of placeables of that nameTag within the PEs area.")]
[PEStageField("creatureGUID",PredefinedEventFieldType.StringField,true,"The guid of the creatures spawned that need to be killed.")]
[PEStageField("creatureCount",PredefinedEventFieldType.IntField,true,"The amount of creatures that must be killed for the stage to advance")]
[PEStageField("spawnRate",PredefinedEventFieldType.FloatField,true,"The time between spawns for each spawner.")]
public class EventNestSpawners : PredefinedEventStageScript
{
	string targetName = string.Empty;
	string targetGUID = string.Empty;
	
	PlaceableData targetData;
	int totalTargets;
	/// <summary>
	/// Nests still standing; the destroy phase lasts while this is nonzero.
	/// </summary>
	int targets;
	
	float spawnRate;
	/// <summary>
	/// Seconds until the next spawn pass; refilled from spawnRate after each pass and on wake.
	/// </summary>
	float remainingSpawnRate;
	
	int creatureCount;
	CreatureData creatureData;
	string creatureGUID = string.Empty;
	
	Timer checkEnemies = new Timer(1);
	public override void OnInit(PredefinedEvent evt)
	{
		targetName = evt.GetCurrentStage().GetStringField("targetName");
		targetGUID = evt.GetCurrentStage().GetStringField("targetGUID");
		targetData = EGame.i.getDatabase().getTangible<PlaceableData>(targetGUID);
		totalTargets = evt.GetCurrentStage().GetIntField("totalTargets");
		targets = totalTargets;
		
		spawnRate = evt.GetCurrentStage().GetFloatField("spawnRate");
		remainingSpawnRate = spawnRate;
		
		creatureCount = evt.GetCurrentStage().GetIntField("creatureCount");
		creatureGUID = evt.GetCurrentStage().GetStringField("creatureGUID");
		creatureData = EGame.i.getDatabase().getTangible<CreatureData>(creatureGUID);
	}
	
	public override void OnUpdate(PredefinedEvent evt) {
		if (gc.net.IsClient)
			return; // Servers Only Updates

		int xstart = evt.GetPosition().x;
		int ystart = evt.GetPosition().y;
		int xrange = evt.GetSize().x;
		int yrange = evt.GetSize().y;

	    if(targets != 0)
		{
			remainingSpawnRate-=Time.deltaTime;
			if (remainingSpawnRate < 0)
			{
				remainingSpawnRate = spawnRate;

				int enemyCount = 0;
				evt.world.getEntitiesInAreaStep(xstart, ystart, xrange, yrange, delegate(Entity entity)
				{
					if (entity.entityTypeID != EntityType.Creature)
						return true;

					Creature creature = entity as Creature;
					if (creature == null)
						return true;

					if (creature.data.guid == creatureGUID)
						enemyCount++;

					return true;
				});

				// Spawning is capped at creatureCount per nest. Example: 3 nests of 2 give a cap
				// of 6, so no pass runs with 6 present, but with 5 present the pass still adds up
				// to 6 more.
				if (enemyCount >= (totalTargets*creatureCount))
				{
					return;
				}

				// Every placeable in the area with the target name spawns creatureCount creatures.
				evt.world.GetPlaceablesInAreaStep(xstart, ystart, xrange, yrange, delegate(Placeable placeable)
				{
					if (placeable.NameTag != targetName)
						return;

					for(int i=0; i<creatureCount; i++)
					{
						SpawnCreature(placeable);
					}
				});
			}
		}
		else
		{
			// After all nests are gone, the area is scanned each time checkEnemies expires, and
			// the stage advances only when no creature with the configured GUID is left.
			if(checkEnemies.expired())
			{
				checkEnemies.reset();
				bool foundEntity = false;
				evt.world.getEntitiesInAreaStep(xstart, ystart, xrange, yrange, delegate(Entity entity)
				{
					if (entity.entityTypeID != EntityType.Creature)
						return true;

					Creature creature = entity as Creature;
					if (creature == null)
						return true;

					if (creature.data.guid == creatureGUID)
						foundEntity = true;
					
					return true;
				});

				if (!foundEntity)
					evt.AdvanceStage();
			}
		}
	}

	void SpawnCreature(Placeable placeable)
	{
	    Vector2 target = placeable.Middle;
        // The spawn starts at the placeable's middle; GetValidSpawn may move it, and nothing is
        // created when it reports no valid spot.
        if (placeable.world.GetValidSpawn(ref target, creatureData.size, false))
            EGame.i.getCreatureFactory().Create(creatureData, placeable.world, target.x, target.y, false);
	}

	public override bool OnCheckMarked(PredefinedEvent evt, IEventMarker marker)
	{
		Placeable p = marker as Placeable;
		
		if(p == null)
			return false;

		return (p.NameTag == targetName);
	}

	public override void OnActivateStage(PredefinedEvent evt)
	{
		// Server Checks Targets
		CheckActiveTargets(evt);
	}

	public override void OnWake(PredefinedEvent evt, float sleepTime)
	{
		// The spawn countdown restarts at full length after waking.
		remainingSpawnRate = spawnRate;
		
		CheckActiveTargets(evt);
	}
	
	void CheckActiveTargets(PredefinedEvent evt)
	{
		// Lets the server check how many targets are active
		if (gc.net.IsClient)
			return;

		// Without a target GUID the recount is skipped and targets keeps its value. Otherwise
		// targets becomes the number of named placeables actually in the area and is sent to
		// clients.
		if (targetGUID == string.Empty)
			return;

		int xstart = evt.GetPosition().x;
		int ystart = evt.GetPosition().y;
		int xrange = evt.GetSize().x;
		int yrange = evt.GetSize().y;
	
		// TargetCount check
		targets = evt.world.GetPlaceablesInAreaWithNameCount(xstart, ystart, xrange, yrange, targetName);
		
		// Send Init update
		evt.SendStateUpdate();
	}
	
	public override void OnSendStatePacket(PredefinedEvent evt, NetOutgoingMessage msg)
	{
		// Both counts travel as single bytes, in the order OnReceiveStatePacket reads them.
		msg.Write((byte)totalTargets);
		msg.Write((byte)targets);
	}

	public override void OnReceiveStatePacket(PredefinedEvent evt, NetIncomingMessage msg)
	{
		totalTargets = msg.ReadByte();
		targets = msg.ReadByte();
	}

	public override void OnGameEvent(PredefinedEvent evt, PredefinedEventGameEvents gameEvt, object parameter)
	{
		if (gc.net.IsClient)
			return;

		if (gameEvt == PredefinedEventGameEvents.DamageDestroyedPlaceable)
		{
			Placeable p = (Placeable)parameter;

			if (p.NameTag == targetName)
			{
				// Each destroyed nest lowers targets; the stage does not advance here but in
				// OnUpdate, once the creatures are gone.
				targets--;
				
				// Check to send state update!
				if (gc.net.IsServer)
					evt.SendStateUpdate();
			}
		}
	}
	
	public override string GetGoal(PredefinedEvent evt)
	{
		if (targetData == null)
			return ErrorBadObjStage;
		
		// Example: totalTargets 4 with targets 1 shows 'Destroy 3/4'; at zero the text switches to
		// the kill phase.
		if (targets != 0)
			return "Destroy " + (totalTargets-targets) + "/" + totalTargets + " " + targetData.name + ".";
		else
			return "Kill all " + creatureData.name + ".";
	}
}
