/*
 * Represents an item lying in a world as an entity. CreateWorldItem adds it to the world and sets
 * its despawn time 200 past the current system time. On a server it registers the item for
 * networking; on a client it marks the item as local. Each update pulls the item toward a player
 * that called Grabbing. While the shared combine timer is expired, each update also files the item
 * under its 3-by-3 cell in static tables, and ItemCombineCheck merges equal items one cell per
 * call. check calls Pickup when the item touches the grabbing player or the vehicle that player
 * rides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Factories;



public class WorldItem : EoSEntity{

  //=====================================Static Globals===================================
	public Item item;
	/// <summary>
	/// Shared by every world item. While it reads as expired, each updating item files itself into
	/// the cell tables, and ItemCombineCheck resets it.
	/// </summary>
	static public Timer itemCombineTimer = new Timer(5);
	/// <summary>
	/// Maps a cell hash to the items filed in that cell. worldItemPoints holds the hashes still
	/// waiting for ItemCombineCheck, and the Contains check keeps each hash in it once.
	/// </summary>
	static Dictionary<int, List<WorldItem>> worldItemsByPoint = new Dictionary<int, List<WorldItem>>();
	static Stack<int> worldItemPoints = new Stack<int>();


	override public byte SubjectTypeID { get { return (byte)NetSubjects.WorldItem; } }



	//========================================Entity Variable Stuff============================
	Image iconImage;

	/// <summary>
	/// The player this item flies toward after Grabbing. It is cleared when Pickup fails to insert,
	/// or when the item touches a vehicle the player neither drives nor rides in.
	/// </summary>
	PlayerEntity lockedPicker=null;

	/// <summary>
	/// Set only for client-side items made through CreateWorldItem. Pickup on a client kills items
	/// without this flag and does not insert them.
	/// </summary>
	private bool localItem = false;
	private double dieTime = 0f;

	public WorldItem(World world,float x,float y,EntitySettings settings):base(world,x,y,settings){
		info.networkScope = NetworkScope.Sector;
		entityTypeID = 4;

	}

	public static WorldItem CreateWorldItem(float x,float y,World world,Item item){
		WorldItem w = new WorldItem(world,x,y,new WorldItemSettings {item = item});
		world.addEntity(w);
		w.info.position = w.pos; //Just to make sure
		w.info.worldID = world.worldID;
		w.dieTime = gc.system.Time + 200f;
	  if(gc.net.IsServer){
			gc.net.RegisterSubject(w);
		}

		if(gc.net.IsClient){
			w.localItem = true;
		}
		return w;
	}

	public override void LoadSettings (EntitySettings settings)
	{
		base.LoadSettings (settings);
		size = new Vector2(1f,1f);
		gravityFactor = 1f;
		checkAgaints = CollisionType.A;

		// Starts with a downward velocity before gravity applies.
		vel.y = -10f;

		WorldItemSettings s = (WorldItemSettings) settings;
		item = s.item;

		TangibleData gearData = EGame.i.getDatabase().getTangible<TangibleData>(item.TangibleGUID);

		// On an unknown tangible the item kills itself before the icon is set, so iconImage stays
		// null and draw skips the quad.
		if(gearData == null){
			Debug.LogError("Could not create world item on: "+item.TangibleGUID);
			kill ();
			return;
		}
		ignoreDamage = true;
		animSheet = new AnimationSheet("allitems",32,32, "icerange");
		addAnim("idle", 0.05f, new int[] {0,1,2,3,4}, false);
		offset = Vector2.one * -0.5f;
		if(gearData.icon != string.Empty){
			iconImage = new Image(ResourceGUIDs.Directories.AllTangibles+gearData.icon);
		}else{
			iconImage = new Image(ResourceGUIDs.Directories.AllTangibles+"default");
		}



	}

	public override void update ()
	{
		// Only non-client instances expire the item; clients never time it out here.
		if (!gc.net.IsClient && gc.system.Time > dieTime)
		{
			kill();
			return;
		}


		if(lockedPicker != null){
			// Velocity is reset every frame to speed 50 along the direction to the picker, before
			// base.update moves the item.
			vel = (lockedPicker.pos - pos).normalized * 50f;
		}

		info.position = pos;

		base.update ();

		if (itemCombineTimer.expired()) {
			// Cell coordinates are the position divided by 3 and truncated; for example, position
			// (10, 7) gives cell (3, 2).
			int hash = EdgeWorld.GetPointHash((ushort)(pos.x / (float) 3), (ushort)(pos.y / (float) 3));
			if (!worldItemPoints.Contains(hash))
				worldItemPoints.Push (hash);

			if (!worldItemsByPoint.ContainsKey (hash)) {
				worldItemsByPoint.Add (hash, new List<WorldItem> { this });
			}
			else {
				worldItemsByPoint [hash].Add (this);
			}
		}
	}

	public void Grabbing(PlayerEntity grabber){
		lockedPicker = grabber;
		ignoreTerrain = true;
	}

	/// <summary>
	/// Touching the locked player picks the item up. Touching a vehicle picks it up only if the
	/// locked player is mounted in it or is a passenger; otherwise the lock drops and the item
	/// stops.
	/// </summary>
	public override void check (Entity other)
	{
		if(lockedPicker == null || other == null)
			return;
		if(lockedPicker == other as PlayerEntity && lockedPicker.entityTypeID == EntityType.Player){
			Pickup(lockedPicker as PlayerEntity);
		}else if(lockedPicker.entityTypeID == EntityType.Player && other.entityTypeID == EntityType.Vehicle){
			if(lockedPicker.mounted == other as Vehicle || lockedPicker.passengerIn == other as Vehicle){
				Pickup(lockedPicker);
			}else{
				lockedPicker = null;
				ignoreTerrain = false;
				vel = Vector2.zero;
			}
		}
	}

	/// <summary>
	/// Ammo is checked against the player's ammo cache by ammo type, and other items against the
	/// inventory sack. Missing tangible data kills the item and returns false.
	/// </summary>
	public bool CanReceive(PlayerEntity checker){
		if(item.getTangibleData() == null) { kill (); return false; }

		if(item.getTangibleData().type == ResourceGUIDs.TangibleTypes.Ammo) {
			AmmoData ammo = (AmmoData) item.getTangibleData();
			if(checker.Container.ammoCache.CanConsume(ammo.ammoType)){
				return true;
			}
		}else{
			Sack i = checker.Container.getInventory();
			if(i.CanReceive(item)){
				return true;
			}
		}
		return false;
	}

	public void Pickup(PlayerEntity picker){
		// A client inserts only items it created itself; an item that arrived from the network is
		// simply removed.
		if (gc.net.IsClient && !localItem){
			kill();
			return;
		}

		bool inserted = picker.insertItem(item, true);
		if(inserted){
			kill();
			return;
		}
		// When insertion fails, the item is released, stops moving and collides with terrain
		// again.
		lockedPicker = null;
		ignoreTerrain = false;
		vel = Vector2.zero;

	}

	/// <summary>
	/// On the server the item is also unregistered, so it stops being sent to clients.
	/// </summary>
	public override void kill ()
	{
		base.kill ();
		if(gc.net.IsServer)
			gc.net.UnregisterSubject(this);
	}

	public override void draw ()
	{
		if (iconImage != null) {
			GL.Begin (GL.QUADS);
			GL.Color (Color.white);
			iconImage.draw (pos.x, pos.y, 0, 0, 1f);
			GL.End ();
		}

		base.draw ();
	}



	/// <summary>
	/// The Add packet carries the world id followed by the item, in the order ReceivePacket reads
	/// them.
	/// </summary>
	public override void CreatePacket(SubjectEvent eventType , NetworkEvent evt)
	{
		switch(eventType) {
		case SubjectEvent.Add:
			evt.message.Write(info.worldID);
			item.Send((Lidgren.Network.NetOutgoingMessage)evt.message);
			break;
		}
		base.CreatePacket(eventType, evt);
	}

	public override void ReceivePacket(SubjectEvent eventType , NetworkEvent evt)
	{
		switch(eventType) {
		case SubjectEvent.Add:

			// The receiver rebuilds the item from the packet and runs the same LoadSettings as
			// local creation. It joins the world only if the world id resolved.
			currentWorld = EGame.i.getWorldByID(evt.message.ReadUInt16());

			Item wItem = new Item ();
			wItem.Receive ((Lidgren.Network.NetIncomingMessage)evt.message);
			LoadSettings(new WorldItemSettings { item = wItem });
			if(currentWorld != null)
				currentWorld.deferredAdd(this);

			break;
		case SubjectEvent.Remove:
			if(currentWorld != null)
				currentWorld.deferredRemove(this);
			break;
		}
		base.ReceivePacket (eventType, evt);
	}



	/// <summary>
	/// Handles one cell per call. With no cells pending it clears the cell map and returns. Two
	/// items merge when they are equal and their charges sum strictly below maxStack: charges 3 and
	/// 4 with maxStack 10 give 7 on the first and kill the second. Charges 5 and 5 reaching 10 stay
	/// apart. b-- keeps the index on the item that shifted into the removed slot.
	/// </summary>
	public static void ItemCombineCheck () {
		if (worldItemPoints.Count == 0) {
			if (worldItemsByPoint.Count > 0) {
				worldItemsByPoint.Clear();
			}

			return;
		} else {
			if (itemCombineTimer.expired()) {
				itemCombineTimer.reset();
			}

			// The popped cell's list stays in the map until the stack empties and Clear runs.
			int pointHash = worldItemPoints.Pop();

			for (int a = 0; a < worldItemsByPoint[pointHash].Count; a++) {
				for (int b = a + 1; b < worldItemsByPoint[pointHash].Count; b++) {
					if (worldItemsByPoint[pointHash][a].item.Equals(worldItemsByPoint[pointHash][b].item) && (worldItemsByPoint[pointHash][a].item.Charges + worldItemsByPoint[pointHash][b].item.Charges) < worldItemsByPoint[pointHash][a].item.getTangibleData().maxStack) {
						worldItemsByPoint[pointHash][a].item.Charges += worldItemsByPoint[pointHash][b].item.Charges;
						worldItemsByPoint[pointHash][b].item.Charges = 0;
						worldItemsByPoint[pointHash][b].kill();
						worldItemsByPoint[pointHash].RemoveAt(b--);
					}
				}
			}
		}
	}
}

/// <summary>
/// Carries the item into LoadSettings.
/// </summary>
public class WorldItemSettings : EntitySettings {
	public Item item;
}
