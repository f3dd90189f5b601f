/*
 * A networked creature entity built from CreatureData. It sets up animations and stats, applies
 * timed knockback, removes itself when no player is near, and drops loot when killed. The server
 * sends the position at a steady rate, and on Add it sends the world and data IDs that clients
 * read to rebuild the creature. CreatureCount goes up in LoadSettings and down in kill.
 */
using UnityEngine;
using System;
using Jurassic.Library;
using Ionic.Zlib;

public class Creature : ScriptedEntity {
	
	/// <summary>
	/// Live creature counter, incremented in LoadSettings and decremented in kill.
	/// </summary>
	public static int CreatureCount = 0;
	
	private static System.Random random = new System.Random();
	
	public Creature(World world, float x, float y, EntitySettings settings):base(world, x, y, settings){
		info.networkScope = NetworkScope.Sector;
		factionID = Faction.Enemy;
		entityTypeID = EntityType.Creature;
		invokePlaceableTrigger = true;
	}
	public bool skipNormalDraw = false;
	protected AnimationEffect spawnEffect;
	
	
	public bool allowKnockback = true;
	
	Timer deathTimer = new Timer(5);
	Timer knockbackTime = new Timer(0.2f);
	Vector2 knockBackDirection = Vector2.zero;
	
	private float hueValue = 0f;
	
	
	bool firstUpdate = true;
	Timer updateRate = new Timer(0.16f);
	public bool allowAutoCleanup = true;
	public bool netUpdate = true;
	
	public override byte SubjectTypeID
	{
		get{ return (byte)NetSubjects.Creature;}
	}
	
	public void SetHue(float hue){
		
		hueValue = hue;
	}
	
	/// <summary>
	/// Runs on creation and again on clients when an Add packet arrives. It has to finish setting
	/// up animations, size and stats before base.LoadSettings runs.
	/// </summary>
	public override void LoadSettings(EntitySettings settings){
		
		CreatureCount+=1;
		
		mask = CollisionType.B;
		info.worldID = currentWorld.worldID;
		var creatureSettings = settings as ScriptedEntitySettings;
		var data = creatureSettings.data as CreatureData;
		
		animSheet = new AnimationSheet(f.S.A.jn(-1639524060)+data.sprite, (int)data.pixelPerFrame.x, (int)data.pixelPerFrame.y, f.S.A.jn(-1639520952));
		
		
		if (data.animations != null){
			foreach (var ad in data.animations.Values)
			{
				var animData = ad as AnimationData;
				animData.path = animSheet.path;
				var anim = new Animation(animData);
				
				// An animation name already present is logged and skipped, so the first definition
				// wins.
				if (anims.ContainsKey(animData.info.name))
				{
					 UnityEngine.Debug.LogError(f.S.A.jn(-1639524067)+animData.info.name+f.S.A.jn(-1639523975)+data.guid);
				}else{
					anims.Add(animData.info.name, anim);
				}
			}
						
			if (anims.ContainsKey(f.S.A.jn(-1639517224))){
				currentAnim = anims[f.S.A.jn(-1639517224)];
			}
		}
		
		size = data.size;
		offset = data.offset;
		// Size and offset are also written back into settings, so base.LoadSettings sees the
		// creature data's values.
		settings.size = data.size;
		settings.offset = data.offset;
		
		maxHealth = data.Health;
		health = maxHealth;
		
		maxEnergy = data.Energy;
		energy = maxEnergy;
		
		dodge =data.dodge;
		spawnEffect = new AnimationEffect(pos.x -offset.x, pos.y-offset.y, f.S.A.jn(-1639524011), 128, 128, 0.044f, new int[]{0,1,2,3,4,5}, false);
		
		if (data.immuneKnockback){
			allowKnockback = false;
		}
		base.LoadSettings(settings);
	}
	
	/// <summary>
	/// Scales the push by the creature's absorbKnockback and adds it to the current velocity.
	/// fixedUpdate then forces that velocity until the timer runs out. Creatures immune to
	/// knockback ignore the call.
	/// </summary>
	public void Knockback(float time, Vector2 kb)
	{
		if (!allowKnockback){
			return;
		}
		kb *= (data as CreatureData).absorbKnockback ;
		knockBackDirection = kb + vel;
		knockbackTime.set(time);
	}
	
	public override void fixedUpdate(){
		base.fixedUpdate();
		if (!knockbackTime.expired())
		{
			vel = knockBackDirection;
		}
	}
	

	public override void update(){
		if (data == null)
		{
			return;
		}
		
		if (hueValue != 0 && currentAnim != null && currentAnim.sheet != null && currentAnim.sheet.image != null)
		{
			color.r = hueValue;
		}
		
		var d = data as CreatureData;
		// Frame size is set once, after the image loads. For a 512-pixel-wide image with 4 frames
		// across, each frame is 128 wide.
		if (animSheet.image.loaded && animSheet.width == 0)
		{
			animSheet.width = animSheet.image.width / (int)d.animFrames.x;
			animSheet.height = animSheet.image.height / (int)d.animFrames.y;
		}
		if (spawnEffect!=null){
			spawnEffect.pos = pos - offset;
		}
		
		// Every 5 seconds on the server or in single-player, a creature with no player within 80
		// units is killed. The check compares squared distances against 6400.
		if (!gc.net.IsClient && allowAutoCleanup && deathTimer.expired()){
			var listToCheck = currentWorld.GetAllEntityByID(EntityType.Player);
			bool found = false;
			foreach (var pl in listToCheck){
				var distSq = ((pl.pos - pos).sqrMagnitude);
				if (distSq < (80 * 80)){
					found = true;
					break;
				}
			}
			if (!found){
				kill();
			}
			deathTimer.reset();
			
		}
		
		base.update();
		
		// The server sends the position about every 0.16 s. The first send randomizes the timer
		// and later sends reset it.
		if (gc.net.IsServer && netUpdate && updateRate.expired()){
			info.position = pos;
			info.SendSubjectUpdated(this);
			if (firstUpdate)
			{
				firstUpdate = false;
				updateRate.randomize();
			}else{
				updateRate.reset();
			}
		}
	}
	
	public override void kill()
	{
		CreatureCount-=1;
		if (gc.net.IsServer){
			gc.net.UnregisterSubject(this);		
		}
	
		base.kill();
	}
	public override void draw(){
		if (!skipNormalDraw)
		{
			base.draw();
		}
	}
	
	public void manualDraw()
	{
		base.draw();
	}
	
	/// <summary>
	/// Loot is rolled only when not a client. In a dungeon room, the room's loot table is used
	/// unless noDungeonLoot is set. If the dungeon or its table is missing there, nothing drops and
	/// the nested list is not tried.
	/// </summary>
	public override void murdered(Entity murderer){
		if (gc.net.IsClient){
			return;
		}
		
		var d = (CreatureData)data;
		
		if (d.lootChance != 0){
			if ((float)random.NextDouble() <= d.lootChance){
				//check if it has a loot table
				var edgeWorld = EOSWorld as EdgeAlternateWorld;
				if (edgeWorld != null && edgeWorld.dungeonID != 0 && !d.noDungeonLoot)
				{
					
					//server decision
					var dungeon = EGame.i.getOverworld().dungeonManager.GetDungeon(edgeWorld.dungeonID);
					
					if (dungeon!=null){
						
						var tData = EGame.i.getDatabase().getTangible<NestedLootTableData>(dungeon.GetRoomLootTable(edgeWorld.roomID));
						
						if (tData!=null){	
							var items = tData.getLoot(d.dungeonLootQuantity, 0);
							
							for (var i=0; i<items.Count; i++){
								WorldItem.CreateWorldItem(pos.x, pos.y, currentWorld, items[i]);			
							}
						}
					}
				}else if (d.nestedLootList != null && d.nestedLootList.Length > 0){
					for (var i=0; i<d.nestedLootList.Length; i++){
						var tData = EGame.i.getDatabase().getTangible<NestedLootTableData>(d.nestedLootList[i].tableGUID);
						if (tData == null){
							continue;
						}
						
						var items = tData.getLoot(d.nestedLootList[i].quantity, 0);
						for (var j=0; j<items.Count; j++){
							WorldItem.CreateWorldItem(pos.x, pos.y, currentWorld, items[j]);			
						}
					}
				}
			}
		}
		
		base.murdered(murderer);
	}
	
	/// <summary>
	/// The Add packet writes the world ID and then the data's uniqueID. ReceivePacket reads them
	/// back in the same order, as UInt16 then UInt32.
	/// </summary>
	public override void CreatePacket(SubjectEvent eventType, NetworkEvent evt){
		
		switch (eventType)
		{
			case SubjectEvent.Add:
				evt.message.Write(info.worldID);//world
				evt.message.Write(data.uniqueID);
				break;
		}
		
		base.CreatePacket(eventType, evt);
	}
	
	public override void ReceivePacket(SubjectEvent eventType, NetworkEvent evt){
				
		switch (eventType){
			
			case SubjectEvent.Add:
				currentWorld = EGame.i.getWorldByID(evt.message.ReadUInt16());//World
				var dData = EGame.i.getDatabase().getTangible<CreatureData>(evt.message.ReadUInt32());//GUID
	
				if (dData != null)
				{
					var eSettings = new ScriptedEntitySettings{data = dData, 
						script = EGame.i.getCreatureFactory().CreateScriptBehaviour(dData.behaviour)};
					
					LoadSettings(eSettings);			
					
					currentWorld.deferredAdd(this);
				}
			break;
			case SubjectEvent.Remove:
				currentWorld.deferredRemove(this);
				var baseCrea = script as BaseCreature;
				// Gibs are made on removal only for a creature below maximum health.
				if (baseCrea != null && baseCrea.scriptedEntity.health < baseCrea.scriptedEntity.maxHealth)
				{
					baseCrea.MakeGibs();
				}
			break;
		}
		
		base.ReceivePacket(eventType, evt);
	}
}
