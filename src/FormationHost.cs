/*
 * Placeable script that owns at most one Formation and connects it to the world, saving and
 * networking. SetupGrowth and ForcePlant choose the Formation subclass from the data's
 * formationType and run Setup. OnWorldReady rebuilds the formation from the guid and growthStage
 * kept in the placeable's customData, and OnPreSave writes them back. Clients send damage to the
 * server, which applies it and broadcasts the result. An Update packet carries the data's uniqueID
 * and stage; receivers store them and rebuild through OnWorldReady. Debris particles are skipped
 * on a server, and damage effects are throttled by a timer shared by every host.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;


[Factory("Placeables", "formation")]
public class FormationHost : PlaceableScript
{
	/* FIELDS */
    private Image           placeableAreaOverlay; 

    /// <summary>
    /// Loaded on the first OnInit and shared by every host.
    /// </summary>
    private static ParticleEmitterData emitterData = null;
    /// <summary>
    /// Shared by all hosts, so damage effects from every host are throttled together.
    /// </summary>
    private static Timer                         emitterTimer = new Timer(0.1f);
    private static Vector2[] neighbours = new Vector2[] { new Vector2(0, -1), new Vector2(1, 0), new Vector2(0, 1), new Vector2(-1, 0) };

    /// <summary>
    /// Set by Shake and cleared by OnDraw once shakeTimer expires.
    /// </summary>
    private float shakePower = 0;
    private Timer shakeTimer = new Timer(0);

    private Formation        formation;

    private System.Random rand = new System.Random();

    /* CONSTRUCTORS */
    public FormationHost()
    {
        
    }
    
    public override void OnInit()
    {
        base.OnInit();

        if (emitterData == null)
        {
            emitterData = EGame.i.getDatabase().getTangible<ParticleEmitterData>("0789a8ca-fcfb-492e-bfba-ed89e20a02ef");
        }

        placeableAreaOverlay = new Image("GUIShapes/whiteSolidSquare");
        placeableAreaOverlay.color = new Color(0.5f, 1, 1, 1);
    }

    /* ACCESSORS */
    public bool         SetupGrowth             (ITerrain terrain, int x, int y, FormationManager formationManager, bool generated, float time, Biome biome, bool inside, TerrainType tileUp, TerrainType tileRight, TerrainType tileDown, TerrainType tileLeft)
    {
        FixtureTypeIndex cutFrom = FixtureTypeIndex.None;
        // Each later side overrides the earlier ones, so the priority is left, floor, right, then
        // ceiling. With natural tiles both above and below, cutFrom is Floor.
        if (TileRules.IsNatural(tileUp) && TileRules.IsVisible(tileUp) && !TileRules.IsSystem(tileUp))
        {
            cutFrom = FixtureTypeIndex.Ceiling;
        }
        if (TileRules.IsNatural(tileRight) && TileRules.IsVisible(tileRight) && !TileRules.IsSystem(tileRight))
        {
            cutFrom = FixtureTypeIndex.Right;
        }
        if (TileRules.IsNatural(tileDown) && TileRules.IsVisible(tileDown) && !TileRules.IsSystem(tileDown))
        {
            cutFrom = FixtureTypeIndex.Floor;
        }
        if (TileRules.IsNatural(tileLeft) && TileRules.IsVisible(tileLeft) && !TileRules.IsSystem(tileLeft))
        {
            cutFrom = FixtureTypeIndex.Left;
        }

        // Data is chosen from the biome, the inside flag and cutFrom. A null result makes the
        // method return false.
        FormationData formationData = formationManager.GetRandomFormationData(biome, inside, cutFrom);
        Formation returnFormation = null;
        if (formationData != null)
        {
            // Any type other than the three listed leaves returnFormation null, and the method
            // also returns false.
            switch (formationData.formationType)
            {
                case (FormationType.StaticPlants):
                    returnFormation = new FormationStaticPlant();
                    break;
                case (FormationType.Trees):
                    returnFormation = new FormationTree();
                    break;
                case (FormationType.Vines):
                    returnFormation = new FormationVine();
                    break;
            }
            if (returnFormation != null)
            {
                if (returnFormation.Setup(terrain, x, y, formationData, this, generated, time))
                {
                    formation = returnFormation;
                    // Only non-generated plants are written to customData here and, on a server,
                    // announced with an Update packet. The byte stage matches the ReadByte in
                    // OnReceiveMessage.
                    if (!generated)
                    {
                        placeable.customData.set("guid", formationData.guid);
                        placeable.customData.set("growthStage", (byte)formation.growthStage);
                        if (gc.net.IsServer)
                        {
                            NetOutgoingMessage msg = gc.net.CreateMessage(NetChannel.World);
                            msg.Write((byte)FormationPacket.Update);
                            // Read back as a UInt32 in OnReceiveMessage.
                            msg.Write(formation.data.uniqueID);
                            msg.Write((byte)formation.growthStage);
                            placeable.SendMessage(msg);
                        }
                    }
                    return true;
                }
            }
        }
        return false;
    }

    public override bool    CanRemove               (PlayerEntity player)
    {
        return false;
    }
    public override bool    GetFragile              ()
    {
        if (formation != null)
        {
            return formation.data.fragile;
        }
        // A host with no formation counts as fragile.
        return true;
    }
    public override bool    IsBlocking              ()
    {
        return formation != null;
    }
    public override void    OnDraw                  ()
    {
        if (formation != null)
        {
            Vector2 shake = Vector2.zero;
            // An offset in a random direction, scaled by shakePower, is added on every draw until
            // the timer runs out.
            if (shakePower != 0)
            {
                shake = rand.Direction() * shakePower;
            }
            if (shakeTimer.expired())
            {
                shakePower = 0;
            }
            formation.Draw(placeable.area[0].x + shake.x, placeable.area[0].y + shake.y);
        }
    }
    
    public override void    Wake                    (float sleepLength)
    {
        if (formation != null)
        {
            // TryGrow gates only the growth step; Wake is forwarded even when the formation is
            // fully grown.
            if (formation.TryGrow())
            {
                formation.Grow(sleepLength);
            }
            formation.Wake(sleepLength);
        }
    }

    /// <summary>
    /// Follows the same path as Wake, using a time chosen by the caller.
    /// </summary>
    public void ForceGrow(float growTime)
    {
        if (formation != null)
        {
            if (formation.TryGrow())
            {
                formation.Grow(growTime);
            }
            formation.Wake(growTime);
        }
    }

    public void ForcePlant(FormationData data)
    {
        if (data != null)
        {
            Formation returnFormation = null;
            switch (data.formationType)
            {
                case (FormationType.StaticPlants):
                    returnFormation = new FormationStaticPlant();
                    break;
                case (FormationType.Trees):
                    returnFormation = new FormationTree();
                    break;
                case (FormationType.Vines):
                    returnFormation = new FormationVine();
                    break;
            }
            if (returnFormation != null)
            {
                // Planted at the placeable's first area tile with zero lifetime, so it starts at
                // the lowest stage. Unlike SetupGrowth, nothing is stored in customData or sent.
                if (returnFormation.Setup(placeable.world, placeable.area[0].x, placeable.area[0].y, data, this, false, 0))
                {
                    formation = returnFormation;
                }
            }
        }
    }

    public override void    Sleep                   ()
    {
        if (formation != null)
        {
            formation.Sleep();
        }
    }

    public override void    OnRemoved               ()
    {
        base.OnRemoved();
        // The anchor tile's hash is returned to the formation manager before the formation
        // releases its own tiles.
        placeable.world.formationManager.ReturnSectorValidPoint(placeable.area[0].GetHash() );

        if (formation != null)
        {
            formation.Removed();
        }
    }

    public override void    OnWorldReady            ()
    {
        string guid = string.Empty;
        // Hosts without a stored guid stay empty.
        if (!placeable.customData.get("guid", out guid))
        {
            return;
        }

        FormationData formationData = EGame.i.getDatabase().getTangible<FormationData>(guid);
        if (formationData == null)
        {
            Debug.LogError(guid + " does not exist!");
            // the guid of formation loaded does not exist... delete
            placeable.customData._data.Remove("guid");
            placeable.customData._data.Remove("growthStage");
        }
        else
        {
            switch (formationData.formationType)
            {
                case (FormationType.StaticPlants):
                    formation = new FormationStaticPlant();
                    break;
                case (FormationType.Trees):
                    formation = new FormationTree();
                    break;
                case (FormationType.Vines):
                    formation = new FormationVine();
                    break;
            }

            if (formation == null)
            {
                return;
            }

            // data is set before Load because Load never calls Setup, so ValidatePlant does not
            // run for loaded formations.
            formation.data = formationData;
            formation.Load(this, placeable.customData);
        }
    }

    public override void    OnPreSave               ()
    {
        if (formation != null)
        {
            // The guid is written here and Save adds growthStage, matching the two keys
            // OnWorldReady reads.
            placeable.customData.set("guid", formation.data.guid);
            formation.Save(placeable.customData);
        }
    }

    public void ReceiveFormationDamage(int x, int y, int index, int amount, Humanoid owner = null)
    {
        if (formation == null)
        {
            return;
        }
        // A client only sends the request and the server applies it. The client packet is x, y,
        // index, amount and owner ID, where 0 means no owner.
        if (gc.net.IsClient)
        {
            NetOutgoingMessage msg = gc.net.CreateMessage();
            msg.Write((byte)FormationPacket.Damage);
            msg.Write((ushort)x);
            msg.Write((ushort)y);
            msg.Write((byte)index);
            msg.Write((byte)amount);
            if (owner == null)
            {
                msg.Write((ushort)0);
            }
            else
            {
                msg.Write(owner.info.uniqueID);
            }
            placeable.SendMessage(msg);
        }
        else
        {
            // A server or single player applies the damage locally. A server then rebroadcasts in
            // a different order (index, amount, x, y) with no owner.
            formation.ApplyDamage(index, amount, owner);
            
            if (gc.net.IsServer)
            {
                NetOutgoingMessage msg = gc.net.CreateMessage();
                msg.Write((byte)FormationPacket.Damage);
                msg.Write((byte)index);
                msg.Write((byte)amount);
                msg.Write((ushort)x);
                msg.Write((ushort)y);
                placeable.SendMessage(msg);
            }
            
        }

        // Shake runs in every role, but SpawnDebrisParticles returns early on a server.
        if (emitterTimer.expired())
        {
            emitterTimer.reset();
            Shake(0.04f, 0.2f);
            SpawnDebrisParticles(x, y, 1, 1, formation);
        }
    }

    public override void OnReceiveMessage(NetIncomingMessage msg)
    {
        FormationPacket packetType = (FormationPacket)msg.ReadByte();
        switch (packetType)
        {
            case (FormationPacket.Damage):
                if (gc.net.IsServer)
                {
                    // Reads the client layout written in ReceiveFormationDamage. The call below
                    // then takes the server's apply-and-broadcast branch.
                    int x = msg.ReadUInt16();
                    int y = msg.ReadUInt16();
                    int index = msg.ReadByte();
                    int amount = msg.ReadByte();
                    ushort netUID = msg.ReadUInt16();
                    Humanoid owner = null; 
                    if (netUID != 0)
                    {
                        // An ID of 0 marks damage with no owner.
                        owner = (Humanoid)gc.net.GetNetworkSubject(netUID);
                    }
                    ReceiveFormationDamage(x, y, index, amount, owner);
                }
                else if (gc.net.IsClient)
                {
                    if (formation == null)
                    {
                        Debug.Log("What the hell you guys");
                        break;
                    }
                    // C# evaluates arguments left to right, so these reads follow the server
                    // layout: index and amount here, then x and y below.
                    formation.ApplyDamage(msg.ReadByte(), msg.ReadByte(), null);
                    Shake(0.04f, 0.2f);
                    SpawnDebrisParticles(msg.ReadUInt16(), msg.ReadUInt16(), 1, 1, formation);
                }
                break;

            case (FormationPacket.Update):
                uint formationUID = msg.ReadUInt32();
                byte growthStage = msg.ReadByte();
                FormationData fd = EGame.i.getDatabase().getTangible<FormationData>(formationUID);
                if (fd != null)
                {
                    if (formation != null)
                    {
                        // A different type or stage removes the old formation first, with its
                        // debris and tile release. An unchanged formation is replaced by
                        // OnWorldReady without that step.
                        if (formation.data != fd || formation.growthStage != growthStage)
                        {
                            formation.Removed();
                        }
                    }
                    placeable.customData.set("guid", fd.guid);
                    placeable.customData.set("growthStage", growthStage);
                    // Rebuilds the formation from the customData just written.
                    OnWorldReady();
                }
                break;
        }
    }

    public static void SpawnDebrisParticles(int x, int y, int amount, float rangeModifier, Formation formation)
    {
        // Servers skip all particle work.
        if (gc.net.IsServer)
        {
            return;
        }
        if (formation == null)
        {
            Debug.Log("Null Formation");
        }
        if (formation.host == null)
        {
            Debug.Log("Null Host");
        }

        if (emitterData == null)
        {
            Debug.Log("Null Emitter Data");
        }

        // Particles start at the tile centre and use the data's debris sprite and frames.
        formation.host.placeable.world.overParticleManager.SpawnParticals(amount, rangeModifier, "Placeables/" + formation.data.debrisSprite,
            new Vector2(x + 0.5f, y + 0.5f), formation.data.debrisFrames, emitterData);
    }
    public static void SpawnChunkParticles(int x, int y, int amount, string chunk, int chunkIndex, Formation formation)
    {
        if (gc.net.IsServer)
        {
            return;
        }
        // The path joins sprite, chunk name and index: sprite a, chunk log and index 2 give
        // Placeables/a/log2.
        formation.host.placeable.world.overParticleManager.SpawnParticals(amount, 1, "Placeables/" + formation.data.sprite + "/" + chunk + chunkIndex,
            new Vector2(x + 0.5f, y + 0.5f), formation.data.debrisFrames, emitterData);
    }

    public override string GetHoverText()
    {
        if (formation == null)
            return null;
        return formation.data.name;
    }
    public void Shake(float power, float time)
    {
        shakePower = power;
        shakeTimer.set(time);
    }

    public void SpawnLoot(int x, int y)
    {
        if (formation == null)
        {
            return;
        }
        
        // Loot spawns only on a server or in single player, the same roles that apply damage
        // locally.
        if (gc.net.IsClient)
        {
            return;
        }
        if (formation.data.nestedLootList != null && formation.data.nestedLootList.Length > 0)
        {
            for (int i = 0; i < formation.data.nestedLootList.Length; i++)
            {
                NestedLootTableData nestedTable = EGame.i.getDatabase().getTangible<NestedLootTableData>(formation.data.nestedLootList[i].tableGUID);
                if (nestedTable != null)
                {
                    float nestedLootModifier = 0;
                    // The per-stage modifier is used only when the stage indexes into
                    // nestedGrowthModifier; otherwise it is 0. Example: modifiers [0, 0.5, 1] at
                    // stage 1 give 0.5.
                    if (formation.data.nestedGrowthModifier != null && formation.growthStage < formation.data.nestedGrowthModifier.Length)
                    {
                        nestedLootModifier = formation.data.nestedGrowthModifier[formation.growthStage];
                    }
                    List<Item> items = nestedTable.getLoot(formation.data.nestedLootList[i].quantity, nestedLootModifier);
                    for (int j = 0; j < items.Count; j++)
                    {
                        // Every returned item is dropped at the given tile.
                        WorldItem.CreateWorldItem(x, y, placeable.world, items[j]);
                    }
                }
            }
        }
    }
}
