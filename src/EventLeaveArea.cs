using UnityEngine;

using Lidgren.Network;

/**
 * A stage script that waits for players to leave the stage area and if so advances the current stage of the predefined event.
 * 
 * Stage outcome: OnDeactivate stage is called if connected players leave the event area.
**/
[Factory("PredefinedEvents","EventLeaveArea")]
public class EventLeaveArea : PredefinedEventStageScript
{
    SoundInstance loopSound;
    Timer checkTime = new Timer(1);

    /// <summary>
    /// The area scan runs at most once per timer period rather than every frame.
    /// </summary>
    public override void OnUpdate(PredefinedEvent evt)
    {
	    if (!checkTime.expired())
	        return;

	    checkTime.reset();
	
        int xstart = evt.GetPosition().x;
        int ystart = evt.GetPosition().y;
        int xrange = evt.GetSize().x;
        int yrange = evt.GetSize().y;
		
        bool hasPlayersInside = false;
        // Returning false from the callback stops the scan at the first player found; returning
        // true keeps it going.
        evt.world.getEntitiesInAreaStep(xstart, ystart, xrange, yrange, delegate(Entity entity)
        {
            if (entity.entityTypeID == EntityType.Player)
            {
                hasPlayersInside = true;
                return false;
            }

            return true;
        });
		
        if (!hasPlayersInside)
        {
			// The looping sound is stopped before the stage advances so it does not outlive the
			// stage.
			if (loopSound != null)
			{
				loopSound.Stop();
				loopSound = null;
			}
			
            evt.AdvanceStage();
        }
		else if (loopSound == null)
		{
			loopSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("eb07ba1663db99d42b14599a005605d9"), new Vector2(evt.GetPosition().x + evt.GetSize().x / 2f, evt.GetPosition().y + evt.GetSize().y / 2f));
			loopSound.loop = true;
		}
    }

    public override string GetGoal(PredefinedEvent evt)
    {
	    return "Leave area.";
}
}
