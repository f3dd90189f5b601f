/// <summary>
/// Predefined-event stage that completes once no creature with a given data guid remains in the
/// event area while a player is inside it. On the server, OnUpdate scans the area once a second and
/// advances the stage when it finds a player but no matching creature. OnCheckMarked reports
/// matching creatures as marked.
/// </summary>
[FactoryAttribute("PredefinedEvents", "EventClearCreatures")]
[PEStageFieldAttribute("creatureGUID", PredefinedEventFieldType.StringField, true, "The guid of the creature that needs to be clear of this area, will complete when there are none.")]
public class EventClearCreatures : PredefinedEventStageScript {

	private string creatureGUID;
	private CreatureData creatureData;
	/// <summary>
	/// One-second scan interval; OnInit randomises it and OnWake resets it.
	/// </summary>
	private Timer checkTimer = new Timer(1.0);

	public override void OnInit (PredefinedEvent evt)
	{
		creatureGUID = evt.GetCurrentStage().GetStringField(f.S.A.jn(-1639538495));
		creatureData = EGame.i.getDatabase().getTangible<CreatureData>(creatureGUID);
		
		checkTimer.randomize();
	}

	public override void OnWake(PredefinedEvent evt, float sleepTime)
	{
		checkTimer.reset();
	}

	public override void OnUpdate(PredefinedEvent evt)
	{
		if(gc.net.IsClient) {
			return;
		}
		
		if(!checkTimer.expired()) {
			return;
		}
		
		checkTimer.reset();
		
		int x = evt.GetPosition().x;
		int y = evt.GetPosition().y;
		int width = evt.GetSize().x;
		int height = evt.GetSize().y;
		
		bool foundPlayer = false;
		bool livingTarget = false;
		// Returning false stops the scan at the first matching creature, so later players go
		// unseen, but that case cannot advance the stage anyway.
		evt.world.getEntitiesInAreaStep(x, y, width, height, (Entity entity)=>{
			// Ensure the player is still within the area to avoid them running away from the creatures.
			if(entity.entityTypeID == EntityType.Player) { // Player.
				foundPlayer = true;
			}

			// Only want to check creatures.
			if(entity.entityTypeID != EntityType.Creature) {
				return true;
			}
			
			// Cast into a creature.
			Creature creature = entity as Creature;
			if(creature.data.guid == creatureGUID) {
				livingTarget = true;
				return false; // break early.
			}

			return true;
		});
		
		// Both conditions must hold, so an area left empty with no player in it does not complete
		// the stage.
		if(livingTarget == false && foundPlayer == true) {
			UnityEngine.Debug.Log(f.S.A.jn(-1639543302));
			
			// Correct, advances the event and stops the action.
			evt.AdvanceStage();
		}
	}
	
	public override bool OnCheckMarked(PredefinedEvent evt, IEventMarker marker)
	{
		Creature creature = marker as Creature;
		if(creature != null && creature.data.guid == creatureGUID) {
			return true;
		}
		
		return false;
	}
	
	public override string GetGoal(PredefinedEvent evt)
	{
		// Without creature data the goal falls back to a fixed message.
		if(creatureData == null) {
			return f.S.A.jn(-1639542211);
		}
		
		return f.S.A.jn(-1639542252) + creatureData.name;
	}
}
