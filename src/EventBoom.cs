/*
 * Predefined-event stage that sets off explosions at random points inside the event area for six
 * seconds and then advances. Every 0.1 seconds OnUpdate spawns an explosion prefab and plays a
 * sound on every peer. On the server it also blasts the tiles within radius 5 of that point,
 * clipped to the event rectangle, and removes any placeable on them. The prefab is loaded in
 * OnInit, and the spawned objects are kept in explosions so OnDeactivateStage can destroy them.
 */
using System.Collections.Generic;

[Factory("PredefinedEvents", "EventBoom")]
public class EventBoom : PredefinedEventStageScript
{
	/// <summary>
	/// Interval between explosions, reset after each one.
	/// </summary>
	Timer boomTimer = new Timer(0.1f);
	/// <summary>
	/// Total stage length, reset when the stage activates.
	/// </summary>
	Timer boomLength = new Timer(6f);
	System.Random random = new System.Random();

	UnityEngine.GameObject explosionPrefab;
	
	DynamicPointLight lastLight;
	List<UnityEngine.GameObject> explosions = new List<UnityEngine.GameObject>();
	
	public override void OnInit (PredefinedEvent evt)
	{
		// The resource load, like the later Destroy calls, goes through ThreadEvents.Main instead
		// of running inline.
		ThreadEvents.Main(()=>{
			explosionPrefab = UnityEngine.Resources.Load<UnityEngine.GameObject>(f.S.A.jn(-1639543398));
		});
	}

	public override void OnActivateStage(PredefinedEvent evt)
	{
		boomLength.reset();
		evt.SetForceUnlockTile(true);
	}

	public override void OnDeactivateStage(PredefinedEvent evt)
	{
		if(lastLight != null) {
			evt.world.nLighting.RemoveLightSource(lastLight);
			lastLight = null;
		}
		
		ThreadEvents.Main(()=>{
			for(int i=0; i<explosions.Count; i++) {
				UnityEngine.Object.Destroy(explosions[i]);
			}
		});
	}

	public override void OnUpdate(PredefinedEvent evt)
	{
		// Length is checked before the interval, so no explosion fires after the six seconds are
		// up.
		if(boomLength.expired()) {
			evt.AdvanceStage();
			return;
		}
		
		if(!boomTimer.expired()) {
			return;
		}
		boomTimer.reset();
		
		int x = evt.GetPosition().x;
		int y = evt.GetPosition().y;
		int width = evt.GetSize().x;
		int height = evt.GetSize().y;
		
		// Removes the previous light flash.
		if(lastLight != null) {
			evt.world.nLighting.RemoveLightSource(lastLight);
			lastLight = null;
		}
		
		// This is done regardless of net-mode for visual & audible effect.
		int rx = x + (int)((float)width * random.NextDouble());
		// Together with rx this picks a point in [x, x + width) by [y, y + height), since
		// NextDouble is below 1.
		int ry = y + (int)((float)height * random.NextDouble());
		
		explosions.Add((UnityEngine.GameObject)UnityEngine.Object.Instantiate(explosionPrefab, new UnityEngine.Vector3((float)rx, (float)ry, 0), UnityEngine.Quaternion.identity));
		gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(f.S.A.jn(-1639543362)), new UnityEngine.Vector2(rx, ry));
		
		if(gc.net.IsClient) {
			return;
		}
		
		// The two DoDamageTile calls differ only in their first argument; tiles of the circle
		// outside the event rectangle are skipped.
		evt.world.foreachTileCircle(rx, ry, 5, (cx, cy)=>{
			if(evt.GetRect().Contains(new UnityEngine.Vector2(cx, cy))) {
				evt.world.DoDamageTile(true, TileDamageType.PermaBlast, false, 1000, cx, cy, true, true);
				evt.world.DoDamageTile(false, TileDamageType.PermaBlast, false, 1000, cx, cy, true, true);

				// Removes any placeable left on the tile.
				Placeable placeable = evt.world.GetPlaceable(cx, cy);
				if(placeable != null) {
					evt.world.placeableLayer.RemovePlaceable(placeable, true, false, null);
				}
			}
		});
	}
}
