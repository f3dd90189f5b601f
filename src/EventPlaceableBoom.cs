/*
 * Runs a countdown stage that, when time runs out, blows up each placeable with a given name tag
 * in the event area and then advances. While the stage is active, the event forces its tiles
 * unlocked. The remaining time is saved, sent to clients every few seconds and reduced by the
 * sleep time on wake. TimeExpired does the effects, terrain damage and removals.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Lidgren.Network;

[Factory("PredefinedEvents","EventPlaceableBoom")]
[PEStageField("targetName",PredefinedEventFieldType.StringField,true,"All placeables with this nametag are removed and a boom FX is added at this location.")]
[PEStageField("boomTileRange",PredefinedEventFieldType.IntField,true,"Terrain in this radius of a removed placeable may be destroyed.")]
[PEStageField("waitTime",PredefinedEventFieldType.FloatField,true,"Time to wait, in seconds, time will pass while the PE is sleeping, via wake/sleep calls, if the time has completed while it was sleeping, when it wakes it will process")]
public class EventPlaceableBoom : PredefinedEventStageScript
{
	float waitTime;
	/// <summary>
	/// Seconds left; saved, synced and shown by GetGoal.
	/// </summary>
	float timeRemaining;
	
	string targetName;
	int boomTileRange;
	
	Timer updateTimer = new Timer(5);
	
	public override void OnInit(PredefinedEvent evt)
	{
		waitTime = evt.GetCurrentStage().GetFloatField("waitTime");
		targetName = evt.GetCurrentStage().GetStringField("targetName");
		boomTileRange = evt.GetCurrentStage().GetIntField("boomTileRange");
		
		timeRemaining = waitTime;

		updateTimer.randomize();
	}
	
    public override void OnSave(PredefinedEvent evt, CustomData data)
    {
		data.set("timeRemaining", timeRemaining);
	}

	public override void OnLoad(PredefinedEvent evt, CustomData data)
	{
		data.get<float>("timeRemaining", out timeRemaining);
	}
	
	public override void OnReceiveStatePacket(PredefinedEvent evt, NetIncomingMessage msg)
	{
		timeRemaining = msg.ReadSingle();
	}
	
	public override void OnSendStatePacket(PredefinedEvent evt, NetOutgoingMessage msg)
	{
		msg.Write(timeRemaining);
	}
	
	public override void OnWake(PredefinedEvent evt, float sleepTime)
	{
		if (gc.net.IsClient)
			return; // Servers Only Update

		// Example: 30 seconds left and 45 slept gives -15, so the blast happens right on waking.
		timeRemaining-=sleepTime;
		if (timeRemaining <= 0)
			TimeExpired(evt);
	}
	
	public override void OnActivateStage(PredefinedEvent evt)
	{
		if (gc.net.IsClient)
			return; // Servers Only Update

		timeRemaining = waitTime;
		// Tile unlocking stays forced until OnDeactivateStage turns it off.
		evt.SetForceUnlockTile(true);
	}
	
	public override void OnDeactivateStage(PredefinedEvent evt)
	{
		evt.SetForceUnlockTile(false);
	}

	public override void OnUpdate(PredefinedEvent evt)
	{
		// This also runs on clients, so their shown time keeps counting between state updates; the
		// value is clamped at zero.
		if (timeRemaining > 0)
			timeRemaining-=Time.deltaTime;
		else
			timeRemaining = 0;
		
		if(updateTimer.expired())
		{
			// Overwrites each client's own countdown with the host's value.
			evt.SendStateUpdate();
			updateTimer.reset();
		}

		if(timeRemaining <= 0)
			TimeExpired(evt);
	}
	
	void TimeExpired(PredefinedEvent evt)
	{
		Point pos = evt.GetPosition();

		List<Placeable> toRemove = new List<Placeable>();
		evt.world.GetPlaceablesInAreaStep(pos.x, pos.y, evt.data.width, evt.data.height, delegate(Placeable placeable)
		{
			if (placeable.NameTag == targetName)
			{
				Vector2 middle = placeable.Middle;
				// The explosion animation is added on every peer, while the terrain damage below
				// runs only off clients.
				AnimationEffect boomBoom = new AnimationEffect(middle.x, middle.y, "Content/Tilesets/Feedback/PlaceableExplosionFX5B", 341, 341, 0.066f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, false);
				evt.world.spriteEffects.addEffect(EffectDepth.NoLight, boomBoom);

				if (!toRemove.Contains(placeable))
					toRemove.Add(placeable);

				// Range of destroyed terrain from placeable explosion.
				if (!gc.net.IsClient && boomTileRange > 0)
				{
					// Tiles in the circle but outside the event rectangle are left alone. The two
					// DoDamageTile calls differ only in their first flag, and any placeable on a
					// damaged tile is queued for removal too.
					evt.world.foreachTileCircle((int)middle.x, (int)middle.y, boomTileRange, delegate(int cx, int cy)
					{
						if (evt.GetRect().Contains(new Vector2(cx, cy)))
						{
							evt.world.DoDamageTile(true, TileDamageType.PermaBlast, false, 1000, cx, cy, true, true);
							
							evt.world.DoDamageTile(false, TileDamageType.PermaBlast, false, 1000, cx, cy, true, true);

							Placeable teleportor = evt.world.GetPlaceable(cx, cy);
							if (teleportor != null && !toRemove.Contains(teleportor))
								toRemove.Add(teleportor);
						}
					});
				}
			}
		});

		// Removal waits until the area scan is done, so the placeable layer is not changed while
		// it is walked; the Contains checks keep each placeable in the list only once.
		for (int i = 0; i < toRemove.Count; i++)
			evt.world.placeableLayer.RemovePlaceable(toRemove[i], true);

		// Advance!
		evt.AdvanceStage();
	}
	
	public override string GetGoal(PredefinedEvent evt)
	{
		// Example: 3725.4 seconds shows 'Wait for 01:02:05'.
		return "Wait for " + string.Format("{0:00}:{1:00}:{2:00}", (int)timeRemaining / 3600, ((int)timeRemaining / 60) % 60, (int)timeRemaining % 60);
	}
}
