using UnityEngine;
using System.IO;

#if CLIENT
using Coherent.UI.Binding;
#endif

public class Portal : EoSEntity {
  public ushort alternateWorldID;
  public AlternateWorldType alternateWorldType = AlternateWorldType.Temp;
  public string alternateWorldInput = "";
  public string alternateWorldUUID = "";

  private int portalID = 1;

  private static int lastPortal = 1;

  public Portal(World world) : base(world, 0f, 0f, new EntitySettings()) {
    offset = new Vector2(-2, -2);
    size = new Vector2(4, 4);
    mask = CollisionType.A;
    checkAgaints = CollisionType.Both;

    info.networkScope = NetworkScope.World;
    if (world != null) info.worldID = world.worldID;

    System.Console.WriteLine("Constructing");

    if (!gc.net.IsClient) {
      portalID = lastPortal++;
      EGame.i.getOverworld().portals.Add(portalID, this);
    }
    
    if (gc.net.IsServer) gc.net.RegisterSubject(this);
  }

  public Portal(World world, float x, float y, EntitySettings settings) : base(world, x, y, settings) {
    offset = new Vector2(-2, -2);
    size = new Vector2(4, 4);
    mask = CollisionType.A;
    checkAgaints = CollisionType.Both;

    info.networkScope = NetworkScope.World;
    if (world != null) info.worldID = world.worldID;

    System.Console.WriteLine("Constructing");

    if (!gc.net.IsClient) {
      portalID = lastPortal++;
      EGame.i.getOverworld().portals.Add(portalID, this);
    }

    if (gc.net.IsServer) gc.net.RegisterSubject(this);
  }
  
  public override byte SubjectTypeID {
    get {
      return 25;
    }
  }
  
  public override bool SaveToWorld {
    get {
      return (alternateWorldType == AlternateWorldType.Saved);
    }
  }
  
  public static Portal CreateNewPortal(EdgeDynamicWorld world, Vector2 position, AlternateWorldType alternateWorldType, string worldInput) {
    Portal portal = (Portal)(world.spawnEntity((int)EntityType.Portal, position.x, position.y, new PortalSettings()));
    portal.alternateWorldType = alternateWorldType;
    portal.alternateWorldInput = worldInput;
    portal.pos = position;

    return portal;
  }
  
  void SetupAnimations() {
    #if CLIENT
    AnimationSheet sheet = new AnimationSheet("gfx/entities/reseter.png", 128, 128, "default");

		Animation reset = new Animation(sheet, 0.08f, new int[]{0, 1, 2, 3, 4, 5, 6, 7, 8, 9}, true);
    Animation reset2 = new Animation(sheet, 0.08f, new int[]{11, 12, 13, 14, 15, 16, 17}, false);
		Animation construction = new Animation(sheet, 0.08f, new int[]{18, 19, 20, 21, 22, 23, 24, 25, 26}, true);
    
    anims.Add("constructed", reset);
    anims.Add("init", reset2);
    anims.Add("off", construction);
    currentAnim = anims["constructed"];
    currentAnim.rewind();
    #endif
  }
  
  public override void LoadSettings(EntitySettings settings) {
    SetupAnimations();
  }

  public override void Load(int oldVersion, int currentVersion, BinaryReader reader) {
    alternateWorldUUID = reader.ReadString();
    alternateWorldType = (AlternateWorldType)reader.ReadByte();
    alternateWorldInput = reader.ReadString();
    if (!gc.net.IsClient) EGame.i.getOverworld().portals.Remove(portalID);
    portalID = reader.ReadInt32();
    if (!gc.net.IsClient) EGame.i.getOverworld().portals[portalID] = this;

    if (portalID >= lastPortal) lastPortal = portalID + 1;
  }
  
  public override void Flush(BinaryWriter writer) {
    writer.Write(alternateWorldUUID);
    writer.Write((byte)alternateWorldType);
    writer.Write(alternateWorldInput);
    writer.Write(portalID);
  }
  
  public override void Activate(PlayerEntity activator) {
    if (gc.net.IsClient) return;

    if (alternateWorldID != 0 && EGame.i.getWorldByID(alternateWorldID) != null) {
      EGame.i.WarpEntity(WormHole.Tag, activator, (EdgeDynamicWorld)EGame.i.getWorldByID(alternateWorldID), true);
    } else if (alternateWorldUUID != "" && WorldSave.IsValidWorld(alternateWorldUUID, true)) {
      EGame.i.getWorldManager().MoveToWorld(activator, alternateWorldType, alternateWorldUUID, WormHole.Tag, 0, (ushort worldID) => {

        // Connect portal to the new world
        EdgeAlternateWorld world = (EdgeAlternateWorld)EGame.i.getWorldByID(worldID);

        alternateWorldID = worldID;
        alternateWorldUUID = world.systemName;

        Placeable entity = world.placeableLayer.getPlaceableByTag(WormHole.Tag);
        WormHole.SetData(entity, AlternateWorldType.System, WormHole.routing, string.Empty, portalID);

      }, false);
    } else {
      // Create new world
      EGame.i.getWorldManager().MoveToWorld(activator, alternateWorldType, alternateWorldInput, WormHole.Tag, 0, (ushort worldID) => {

        // Connect portal to the new world
        EdgeAlternateWorld world = (EdgeAlternateWorld)EGame.i.getWorldByID(worldID);

        alternateWorldID = worldID;
        alternateWorldUUID = world.systemName;

        Placeable entity = world.placeableLayer.getPlaceableByTag(WormHole.Tag);
        WormHole.SetData(entity, AlternateWorldType.System, WormHole.routing, string.Empty, portalID);

      }, false);
    }
  }

  public override void update() {
    if (gc.net.IsServer && info.position != pos) {
      info.position = pos;
      info.SendSubjectUpdated(this);
    }

    if (currentAnim.stop && currentAnim == anims["constructed"]) {
      currentAnim = anims["init"];
    }

    base.update();
  }
  
  public override void receiveDamage(DamageType damageType, int amount, Entity from, DamageInfo info = DamageInfo.None, bool send = false) {
    amount = 0;
    base.receiveDamage(damageType, amount, from, info, send);
  }
  
  public override void CreatePacket(SubjectEvent eventType, NetworkEvent evt) {
    switch (eventType) {
      case SubjectEvent.Add:
        evt.message.Write(info.worldID);
        evt.message.Write(alternateWorldUUID);
        evt.message.Write((byte)alternateWorldType);
        evt.message.Write(alternateWorldInput);
        evt.message.Write(portalID);
        break;
    }
    
    base.CreatePacket(eventType, evt);
  }
  
  public override void ReceivePacket(SubjectEvent eventType, NetworkEvent evt) {
    switch (eventType) {
      case SubjectEvent.Add:
        currentWorld = EGame.i.getWorldByID(evt.message.ReadUInt16());
        currentWorld.deferredAdd(this);
        alternateWorldUUID = evt.message.ReadString();
        alternateWorldType = (AlternateWorldType)evt.message.ReadByte();
        alternateWorldInput = evt.message.ReadString();
        portalID = evt.message.ReadInt32();
        EGame.i.getOverworld().portals.Add(portalID, this);
        break;
      case SubjectEvent.Remove:
        currentWorld.deferredRemove(this);
        EGame.i.getOverworld().portals.Remove(portalID);
        break;
    }
    
    base.ReceivePacket(eventType, evt);
  }
}

public class PortalSettings : EntitySettings {
  
}
