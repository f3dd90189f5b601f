/*
 * Represents one object placed on the tile grid of an EdgeDynamicWorld and connects it to terrain,
 * power, rendering, networking and an optional script. Placement starts with the static
 * GetValidFixtureArea search, which fills the area and fixture tile arrays passed to the
 * constructor. From then on, health, solidity, blend and trigger changes are written back to the
 * world's foreground tiles. Damage and repair are replicated through the world net chunk before
 * being applied locally, and they fire script hooks when health crosses the functional threshold.
 * Flush and Load write and read the same binary layout, and OnPostLoad restores state kept in
 * customData. Most lifecycle, input and event calls are passed on to the script when one is
 * attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using Lidgren.Network;
using Jurassic;
using Jurassic.Library;

public class Placeable : IAggroTarget, IEventMarker
{
    /// <summary>
    /// Animations keyed by their info name; the constructor always makes sure an "idle" entry
    /// exists.
    /// </summary>
    public Dictionary<string, Animation> animations = new Dictionary<string, Animation>();

    /// <summary>
    /// Tiles the placeable occupies, in the order IsValidArea fills them. area[0] anchors the
    /// unique ID, net chunk lookups, event positions and drawing.
    /// </summary>
    public Point[] area;
    /// <summary>
    /// Tiles the placeable is attached to, such as floor tiles below it or wall tiles beside it;
    /// IsPointFixture checks against these.
    /// </summary>
    public Point[] fixture;

    public FixtureType fixtureType;

    public PlaceableData data;

    public Animation currentAnimation;
    public AnimationSheet animSheet;

    public PlaceableScript script;

    public SpriteEffectManager effects;
    public EdgeDynamicWorld world;
    public ushort uniWorldID;

    public bool _removed = false;

    public Color color = Color.white;

    /// <summary>
    /// Players currently inside the placeable; OnPlayerEnter and OnPlayerExit keep each player in
    /// the list at most once.
    /// </summary>
    public List<PlayerEntity> occupying = new List<PlayerEntity>();

    /// <summary>
    /// Game time recorded by Sleep; Wake passes the time elapsed since then to the script.
    /// </summary>
    public double sleepTime;
    /// <summary>
    /// Animation for which drawOffset and the pivot were last computed; draw recomputes them only
    /// when currentAnimation differs from this.
    /// </summary>
    Animation lastCalcAnim;

    Vector2 drawOffset;
    /// <summary>
    /// Vertical draw shift in world units, derived from the sheet frame height once the image has
    /// loaded.
    /// </summary>
    float scaleHeight;

    public CustomData customData = new CustomData();

    public Timer sleepTimer = new Timer(5);

    public int health;
    public int maxHealth;

    /// <summary>
    /// Set while health is below data.minFunctionalHealth; blocks Activate and CanActivate and
    /// shows the repair effect.
    /// </summary>
    bool disabled;
    System.Random random = new System.Random();

    /// <summary>
    /// Restored from customData on load and on field change; when false, removed refuses to remove
    /// the placeable.
    /// </summary>
    public bool removeable = true;
    public bool canEventMark = false;

    /// <summary>
    /// Builds the placeable from data already validated by placement or load. It loads a sheet
    /// named after the sprite and fixture type, then wraps each configured animation. Finally it
    /// computes Middle as the mean of the area tiles.
    /// </summary>
    public Placeable(EdgeDynamicWorld world, Point[] area, Point[] fixture, PlaceableData data, FixtureType fixtureType)
    {
        this.world = world;
        this.area = area;
        this.data = data;
        this.fixture = fixture;
        this.fixtureType = fixtureType;

        // Health always starts full here; OnPostLoad later overwrites it from saved customData.
        maxHealth = data.maxHealth;
        health = maxHealth;

        animSheet = new AnimationSheet("textures/placeables/" + data.sprite + "/" + fixtureType.ToString(), 0, 0, ".png");

        if (data.animations != null)
        {
            foreach (AnimationData data2 in data.animations.Values)
            {
                // Points each animation at this sheet's path, overwriting whatever path the shared
                // AnimationData held.
                data2.path = animSheet.path;
                Animation anim = new Animation(data2);
                animations.Add(data2.info.name, anim);
            }
        }

        // Guarantees an "idle" animation (a one-frame, non-looping fallback), so currentAnimation
        // is never left unset.
        if (!animations.ContainsKey("idle"))
        {
            animations["idle"] = new Animation(animSheet, 1, new int[1], false);
        }

        currentAnimation = animations["idle"];

        // Example: area tiles (10,5) and (11,5) sum to (21,10), so Middle is (10.5,5). The effect
        // manager uses this as its object-space origin.
        Vector2 middle = Vector2.zero;

        for (int i = 0; i < area.Length; i++)
        {
            middle += new Vector2(area[i].x, area[i].y);
        }

        Middle = middle / area.Length;

        effects = new SpriteEffectManager();
        effects.objectSpaceOffset = Middle;
    }

    public bool IsDisabled
    {
        get
        {
            return disabled;
        }
    }

    bool hidden;
    /// <summary>
    /// Backed by customData under "hidden", so the value survives Flush and Load. The getter
    /// re-reads the stored value on each access.
    /// </summary>
    public bool Hidden
    {
        get
        {
            customData.get("hidden", out hidden);
            return hidden;
        }
        set
        {
            customData.set("hidden", value);
            hidden = value;
        }
    }

    /// <summary>
    /// Derived from the first area tile only, so two placeables can share an ID only if they share
    /// area[0].
    /// </summary>
    public int UniqueID
    {
        get
        {
            return EdgeWorld.GetPointHash((ushort)area[0].x, (ushort)area[0].y);
        }
    }

    public string HexID
    {
        get
        {
            return UniqueID.ToString("X");
        }
    }

    bool solid = false;
    /// <summary>
    /// Setting this rewrites every area tile in the foreground. Solid takes priority over blend;
    /// otherwise a placeable with no health (maxHealth or health is 0) clears its tiles to Empty,
    /// and any other placeable gets its faction's collide type. receiveDamage and receiveRepair
    /// assign Solid to itself to recompute the tiles after health reaches or leaves zero.
    /// </summary>
    public bool Solid
    {
        get
        {
            return solid;
        }
        set
        {
            TerrainType terrainType = TerrainType.Empty;

            // GetFactionID returns only 1 or 2, so one of these branches always replaces the Empty
            // default.
            if (GetFactionID() == 1)
            {
                terrainType = TerrainType.PlaceableCollideA;
            }
            else if (GetFactionID() == 2)
            {
                terrainType = TerrainType.PlaceableCollideB;
            }

            solid = value;

            for (int i = 0; i < area.Length; i++)
            {
                world.SetForeground(area[i].x, area[i].y, solid ? TerrainType.PlaceableSolid : blend ? TerrainType.PlaceableBlend : (maxHealth == 0 || health == 0 ? TerrainType.Empty : terrainType), false);
            }
        }
    }

    bool blend = false;
    /// <summary>
    /// Uses the same tile rule as Solid without the solid case. Tiles are rewritten only when the
    /// placeable is not solid, because solid tiles take precedence.
    /// </summary>
    public bool Blend
    {
        get
        {
            return blend;
        }
        set
        {
            TerrainType terrainType = TerrainType.Empty;

            if (GetFactionID() == 1)
            {
                terrainType = TerrainType.PlaceableCollideA;
            }
            else if (GetFactionID() == 2)
            {
                terrainType = TerrainType.PlaceableCollideB;
            }

            blend = value;

            if (!solid)
            {
                for (int i = 0; i < area.Length; i++)
                {
                    world.SetForeground(area[i].x, area[i].y, blend ? TerrainType.PlaceableBlend : (maxHealth == 0 || health == 0 ? TerrainType.Empty : terrainType), false);
                }
            }
        }
    }

    bool trigger = false;
    /// <summary>
    /// When not solid, a trigger clears the blend flag and marks every area tile as
    /// PlaceableTrigger, whatever the value set. When solid, only the flag changes.
    /// </summary>
    public bool IsTrigger
    {
        get { return trigger; }
        set
        {
            trigger = value;

            if (!solid)
            {
                if (trigger)
                    blend = false;

                for (int i = 0; i < area.Length; i++)
                {
                    world.SetForeground(area[i].x, area[i].y, TerrainType.PlaceableTrigger, false);
                }
            }
        }
    }

	public void Reset()
	{
		if(script != null)
		{
			script.OnReset();
		}
	}

    /// <summary>
    /// Lowers current health if it now exceeds the new maximum. It also refills a destroyed
    /// (zero-health) placeable, so for example health 0 with a new maximum of 50 becomes 50.
    /// </summary>
    public void SetMaxHealth(int newHealth)
    {
        maxHealth = newHealth;

        if (health > maxHealth)
            health = maxHealth;

        if (health == 0)
            health = maxHealth;
    }

    /// <summary>
    /// Applies damage locally after forwarding it to the net chunk that holds area[0] (when
    /// connected and replicate is true). Indestructible placeables (maxHealth 0) ignore the local
    /// effect. Health is clamped to [0, maxHealth]: health 30, amount 50, maximum 100 gives 0.
    /// </summary>
    public void receiveDamage(DamageType damageType, int amount, Entity from, bool replicate = true)
    {
        if (gc.net.IsConnected && replicate)
        {
            WorldNetChunk Chunk = null;

            if (ENet.i.getWorldNetChunk(area[0].x, area[0].y, world.worldID, out Chunk))
                Chunk.DamagePlaceable(this, damageType, amount, from as EoSEntity);
        }

        if (maxHealth == 0)
            return;

        int newHealth = Mathf.Clamp(health - amount, 0, maxHealth);

        bool disable = false;

        // Destruction happens only on the transition to zero and only if the data allows it.
        // Because it takes the first branch, a destroyed placeable never also runs the disable
        // hooks.
        if (newHealth == 0 && data.damageDestroyable && health != 0)
        {
            if (script != null)
                script.OnDamageDestroyed();

            world.predefinedEventManager.SendGameEvent(area[0].x, area[0].y, PredefinedEventGameEvents.DamageDestroyedPlaceable, this);

            world.placeableLayer.RemovePlaceable(this, true, false, null);
        }
        else if (newHealth < data.minFunctionalHealth && health >= data.minFunctionalHealth)
        {
            disable = true;
            disabled = true;

            if (script != null)
                script.OnDamageDisabled();
        }

        bool setSolid = false;

        // Recorded before health is updated, because the transition test needs the old value.
        if (newHealth == 0 && health != 0)
            setSolid = true;

        // The bar exists only while health is partly depleted; it is created lazily on the first
        // such hit.
        if (newHealth != maxHealth && newHealth != 0)
        {
            MakeHealthBar();
            healthBar.visible = !(newHealth == maxHealth);
        }

        health = newHealth;

        // Re-applies Solid now that health is zero, so the tile rule in the setter sees the new
        // health and can clear the tiles to Empty.
        if (setSolid)
            Solid = Solid;

        // Applies the extra disabledDamage as a second hit. Health is already below the threshold,
        // so this call cannot reach the disable branch again, and the extra hit happens at most
        // once.
        if (disable)
            receiveDamage(damageType, data.disabledDamage, from);

        if (script != null)
            script.OnReceiveDamage(damageType, amount, from);
    }

	/// <summary>
	/// With no script a placeable always blocks, which makes IsValidArea reject placing another
	/// placeable over it.
	/// </summary>
	public bool IsBlocking()
	{
		if(script != null)
			return script.IsBlocking();

		return true;
	}

    /// <summary>
    /// Mirror of receiveDamage: replicates first, then clamps health upward. It re-enables the
    /// placeable when health crosses minFunctionalHealth upward, and recomputes tiles when health
    /// leaves zero.
    /// </summary>
    public void receiveRepair(int amount, Entity from, bool replicated = true)
    {
        if (gc.net.IsConnected && replicated)
        {
            WorldNetChunk Chunk = null;

            if (ENet.i.getWorldNetChunk(area[0].x, area[0].y, world.worldID, out Chunk))
                Chunk.RepairPlaceable(this, amount, from as EoSEntity);
        }

        if (maxHealth == 0)
            return;

        int newHealth = Mathf.Clamp(health + amount, 0, maxHealth);

        if (newHealth >= data.minFunctionalHealth && health < data.minFunctionalHealth)
        {
            disabled = false;
            if (script != null)
                script.OnRepairEnabled();
        }

        bool setSolid = false;

        if (newHealth != 0 && health == 0)
            setSolid = true;

        // Unlike damage, repair never creates the bar; it only hides an existing bar once health
        // is full.
        if (healthBar != null)
            healthBar.visible = !(newHealth == maxHealth);

        health = newHealth;

        if (setSolid)
            Solid = Solid;
    }

    /// <summary>
    /// Creates the repair effect and the health bar only once. The repair effect goes to this
    /// placeable's own effects, and the bar goes to the world's sprite effects just above and right
    /// of Middle.
    /// </summary>
    void MakeHealthBar()
    {
        if (healthBar != null)
            return;

        repairEffect = new AnimationEffect(0, 0, "textures/UI/ingameHealthDamaged", 32, 32, .11f, new int[4] { 0, 1, 2, 3 }, true);
        repairEffect.visible = false;
        effects.addEffect(EffectDepth.NoLight, repairEffect);

        healthBar = new AnimationEffect((Middle.x + (0.5f)), Middle.y + -1, "textures/UI/ingameHealthBar", 64, 12, .11f, new int[11] { 10, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, true);
        healthBar.visible = false;
        if (world != null)
            world.spriteEffects.addEffect(EffectDepth.NoLight, healthBar);
    }

    /// <summary>
    /// Power setup runs only when there is no network or this process is not a client.
    /// </summary>
    public void OnCreate()
    {
        if (gc.net == null || !gc.net.IsClient)
        {
            OnHostSetup();
        }
    }

    public void OnHostSetup()
    {
        refreshPIOSNode();
    }

    /// <summary>
    /// Rebinds this placeable to its power (PIOS) node. It first detaches from any current node and
    /// drops its registry entry. If the stored node GUID no longer matches data.powerNodeGUID, it
    /// removes the stored node from the overworld manager. It then finds the node again by its
    /// stored ID, or creates one when not a client, records the ID and GUID in customData,
    /// subscribes to its events and registers itself under the node ID.
    /// </summary>
    public void refreshPIOSNode()
    {
        if (EGame.i == null)
        {
            return;
        }

        // Unsubscribing first keeps repeated refreshes from attaching the same handlers more than
        // once.
        if (piosNode != null)
        {
            piosNode.onPoweredChange -= OnPIOSNodePowered;
            piosNode.onInputChanged -= OnPIOSInputChanged;
            piosNode.onOutputChanged -= OnPIOSOutputChanged;
            if (world.placeableLayer.placeableByPIOSNodeID.ContainsKey(piosNode.uniqueID))
            {
                world.placeableLayer.placeableByPIOSNodeID.Remove(piosNode.uniqueID);
            }
            piosNode = null;
        }

        uint piosNodeID = 0;
        string previous_guid = null;

        if (customData.get("pios_node_guid", out previous_guid))
        {
            // A GUID change in the data means the saved node belongs to an outdated node
            // definition, so both stored keys are cleared before any lookup.
            if (previous_guid != data.powerNodeGUID)
            {
                customData._data.Remove("pios_node_guid");

                if (customData.get("pios_node_id", out piosNodeID))
                {
                    customData._data.Remove("pios_node_id");

                    var node = EGame.i.getOverworld().piosManager.getNode(piosNodeID);
                    node.Remove();
                }
            }
        }

        if (data.powerNodeGUID != string.Empty)
        {
            if (customData.get("pios_node_id", out piosNodeID))
            {
                piosNode = EGame.i.getOverworld().piosManager.getNode(piosNodeID);
            }

            // Clients never create nodes; when the stored node is missing on a client, piosNode
            // stays null.
            if (piosNode == null)
            {
                if (gc.net == null || !gc.net.IsClient)
                {
                    piosNode = PIOSNode.Create(data.powerNodeGUID, world.database);
                }
            }

            if (piosNode != null)
            {
                customData.set("pios_node_id", piosNode.uniqueID);
                customData.set("pios_node_guid", data.powerNodeGUID);
            }
        }

        if (piosNode != null)
        {
            piosNode.onPoweredChange += OnPIOSNodePowered;
            piosNode.onInputChanged += OnPIOSInputChanged;
            piosNode.onOutputChanged += OnPIOSOutputChanged;

            // Replaces any existing registry entry, because Dictionary.Add throws on a duplicate
            // key.
            if (world.placeableLayer.placeableByPIOSNodeID.ContainsKey(piosNode.uniqueID))
            {
                world.placeableLayer.placeableByPIOSNodeID.Remove(piosNode.uniqueID);
            }

            world.placeableLayer.placeableByPIOSNodeID.Add(piosNode.uniqueID, this);
        }
    }

    public PIOSNode getPIOSNode()
    {
        return piosNode;
    }

    /// <summary>
    /// Forwards the power state from the node this placeable holds, not the node argument passed
    /// in.
    /// </summary>
    void OnPIOSNodePowered(PIOSNode node, bool powered)
    {
        if (script != null)
        {
            script.onPowerState(piosNode.Powered);
        }
    }

    void OnPIOSInputChanged(PIOSNode node, PIOSLink link, LinkStateChange change)
    {
        if (script != null)
        {
            script.onPowerInputChange(link.nickName, change);
        }
    }

    void OnPIOSOutputChanged(PIOSNode node, PIOSLink link, LinkStateChange change)
    {
        if (script != null)
            script.onPowerOutputChange(link.nickName, change);
    }

    /// <summary>
    /// Resolves the node from the stored ID on first use when refreshPIOSNode has not set it. A
    /// placeable with no node is reported as powered, so placeables without power data are never
    /// blocked by power.
    /// </summary>
    public bool IsPowered()
    {
        if (piosNode == null)
        {
            uint piosNodeID = 0;
            if (data.powerNodeGUID != string.Empty && customData.get("pios_node_id", out piosNodeID))
            {
                piosNode = EGame.i.getOverworld().piosManager.getNode(piosNodeID);
                if (piosNode == null)
                {
                    Debug.LogError("Unable to find PowerNode with ID: " + piosNodeID);
                }
            }
        }

        if (piosNode == null)
            return true;

        return piosNode.Powered;
    }

    public void SetPowered(bool powered)
    {
        if (piosNode == null)
            return;

        piosNode.SetPowered(powered);
    }

    /// <summary>
    /// The script's pre-save hook runs before Flush so it can write state into customData before it
    /// is serialized.
    /// </summary>
    public void Save(EdgeDynamicWorld world, BinaryWriter writer)
    {
        if (script != null)
            script.OnPreSave();

        Flush(world, writer);
    }

    public string NameTag
    {
        get
        {
            string result = string.Empty;
            customData.get("nametag", out result);
            return result;
        }

        set
        {
            customData.set("nametag", value);
            return;
        }
    }

    /// <summary>
    /// Stored as a signed long in customData and cast back, so the full 64-bit pattern round-trips.
    /// </summary>
    public ulong SerialID
    {
        get
        {
            long result = 0;
            customData.get("serial_id", out result);
            return (ulong)result;
        }
        set
        {
            customData.set("serial_id", (long)value);
            return;
        }
    }

    public void OnConversationInvoke(PlayerEntity converser, string method)
    {
        if (script != null)
        {
            script.OnDialogInvoke(converser, method);
        }
    }

    /// <summary>
    /// Reads one record in the layout Flush writes: data GUID string or numeric ID, fixture type
    /// byte, byte-counted area and fixture ushort pairs, custom data, then a power-node flag. Every
    /// field is consumed before the missing-data check returns null, so the reader ends positioned
    /// at the next record either way.
    /// </summary>
    public static Placeable Load(EdgeDynamicWorld world, BinaryReader reader, PlaceableFactory factory = null, bool useUUID = false)
    {
        PlaceableData placeableData = null;
        string placeableDataGUID = string.Empty;
        uint placeableUUID = 0;

        if (!useUUID)
        {
            placeableDataGUID = reader.ReadString();
            placeableData = world.database.getTangible<PlaceableData>(placeableDataGUID);
        }
        else
        {
            placeableUUID = reader.ReadUInt32();
            placeableData = world.database.getTangible<PlaceableData>(placeableUUID);
        }

        FixtureType fixtureType = (FixtureType)reader.ReadByte();

        Point[] area = new Point[reader.ReadByte()];

        for (int i = 0; i < area.Length; i++)
            area[i] = new Point(reader.ReadUInt16(), reader.ReadUInt16());

        Point[] fixture = new Point[reader.ReadByte()];

        for (int i = 0; i < fixture.Length; i++)
            fixture[i] = new Point(reader.ReadUInt16(), reader.ReadUInt16());

        CustomData customData = new CustomData();
        customData.Load(reader);

        if (reader.ReadBoolean())
        {
            // The power-node save is read only to advance the stream; its contents are not kept.
            new PowerNodeSave(reader);
        }

        if (placeableData == null)
        {
            Debug.LogError("Unable to load Placeable from Data :" + placeableDataGUID + " this file is probably out of date. Try deleting your overworld or remake the placeable");
            return null;
        }

        if (factory == null)
            factory = EGame.i.getPlaceableFactory();

        // The factory builds the instance and presumably attaches the script; OnPostLoad then
        // restores the saved state from the loaded customData.
        Placeable placeable = factory.Create(placeableData, world, area, fixture, fixtureType, true, customData);
        
        placeable.OnPostLoad(reader);

        return placeable;
    }

    /// <summary>
    /// Counts are written as bytes and coordinates as ushorts, matching the reads in Load. Runtime
    /// state is copied into customData only when a game instance exists. The trailing false tells
    /// Load there is no power-node save.
    /// </summary>
    public void Flush(EdgeDynamicWorld world, BinaryWriter writer, bool useUUID = false)
    {
        if (!useUUID)
        {
            writer.Write(data.guid);
        }
        else
        {
            writer.Write(data.uniqueID);
        }

        writer.Write((byte)fixtureType);

        writer.Write((byte)area.Length);

        for (int i = 0; i < area.Length; i++)
        {
            writer.Write((ushort)area[i].x);
            writer.Write((ushort)area[i].y);
        }

        writer.Write((byte)fixture.Length);

        for (int i = 0; i < fixture.Length; i++)
        {
            writer.Write((ushort)fixture[i].x);
            writer.Write((ushort)fixture[i].y);
        }

        if (EGame.i != null)
        {
            customData.set("health", health);
            customData.set("flip", flipped);
            customData.set("removeable", removeable);
            customData.set("hidden", hidden);
        }

        customData.Flush(writer);

        writer.Write(false);
    }

    /// <summary>
    /// Restores the flip, hidden and removeable flags (removeable defaults to true when absent).
    /// For damageable placeables it restores health, defaulting to full, shows the bar if health is
    /// partly depleted, and marks the placeable disabled if it is below the functional threshold.
    /// </summary>
    void OnPostLoad(BinaryReader reader)
    {
        customData.get("flip", out flipped);
        customData.get("hidden", out hidden);

        if (!customData.get("removeable", out removeable))
        {
            removeable = true;
        }

        if (data.maxHealth != 0)
        {
            if (!customData.get("health", out health))
            {
                health = data.maxHealth;
            }

            // The check compares against maxHealth, which the constructor set from data.maxHealth.
            if (health != maxHealth)
            {
                MakeHealthBar();
                healthBar.visible = !(health == maxHealth);
            }

            if (health < data.minFunctionalHealth)
            {
                disabled = true;

                if (script != null)
                    script.OnDamageDisabled();
            }
        }

        if (script != null)
            script.OnPostLoad();
    }

    public bool IsPointFixture(int x, int y)
    {
        for (int i = 0; i < fixture.Length; i++)
        {
            if (fixture[i].x == x && fixture[i].y == y)
            {
                return true;
            }
        }
        return false;
    }

    public PIOSBehaviour getScriptPIOS()
    {
        if (piosNode == null)
        {
            return null;
        }
        return piosNode.script;
    }

    PIOSNode piosNode;

    /// <summary>
    /// Player-initiated removal. It returns false, with nothing changed, when the placeable is not
    /// removeable or the script vetoes it. Otherwise it clears the tiles, rebinds the node so
    /// piosNode reflects the saved ID, and then deletes that node and its registry and visibility
    /// entries.
    /// </summary>
    public bool removed(PlayerEntity player)
    {
        if (!removeable) return false;

        if (script != null)
        {
            if (!script.CanRemove(player))
                return false;
        }

        doRemove();
        refreshPIOSNode();

        if (piosNode != null)
        {
            Debug.Log("removed piosNode -> " + this.piosNode.uniqueID);
            piosNode.onPoweredChange -= OnPIOSNodePowered;
            piosNode.onInputChanged -= OnPIOSInputChanged;
            piosNode.onOutputChanged -= OnPIOSOutputChanged;
            piosNode.Remove();
            world.placeableLayer.placeableByPIOSNodeID.Remove(piosNode.uniqueID);
            world.placeableLayer.visiblePlaceables.Remove(this);
        }
        else
        {
            Debug.Log("No piosNode was found for removed placeable");
        }

        if (healthBar != null)
        {
            healthBar.done = true;
        }

        return true;
    }

    /// <summary>
    /// Clears the placeable's presence in the world. For a table it also removes Table-fixture
    /// placeables in the row data.requiredArea.y above area[0], across its width. It then empties
    /// every area tile and retires the health bar.
    /// </summary>
    public void doRemove()
    {
        if (script != null)
        {
            script.OnRemoved();
        }


        if (data.table)
        {
            for (int i = 0; i < data.requiredArea.x; i++)
            {
                int x = i + area[0].x;

                int y = area[0].y - (int)data.requiredArea.y;

                Placeable tablePlaceable = world.placeableLayer.GetPlaceable(new Point(x, y));

                if (tablePlaceable != null)
                {
                    if (tablePlaceable.fixtureType == FixtureType.Table)
                    {
                        world.placeableLayer.RemovePlaceable(tablePlaceable, true, true, null);
                    }
                }
            }
        }

        for (int i = 0; i < area.Length; ++i)
            world.SetForeground(area[i].x, area[i].y, TerrainType.Empty, false);

        if (healthBar != null)
            healthBar.done = true;
    }

    public void update()
    {
        if (script != null)
        {
            script.OnUpdate();
        }
    }

    /// <summary>
    /// Per-frame update for visible placeables. Bar frame equals ceil(health / maxHealth × 10):
    /// health 45 of 100 gives frame 5, a full bar gives 10.
    /// </summary>
    public void visibleUpdate()
    {
        if (healthBar != null && healthBar.visible)
        {
            healthBar.setFrame(Mathf.CeilToInt(((float)health / maxHealth) * 10));
        }

        if (repairEffect != null)
        {
            repairEffect.visible = disabled;
        }


        effects.update();

        if (currentAnimation != null)
        {
            currentAnimation.update();
        }

        if (script != null)
            script.OnVisibleUpdate();
    }

    public virtual void lastDraw()
    {
    }

    /// <summary>
    /// Syncs the fields cached in members from customData before letting the script react, so
    /// script code sees the new values.
    /// </summary>
    public void onFieldChanged(string field)
    {
        if (field == "flip")
        {
            customData.get("flip", out flipped);
        }

        if(field == "removeable")
        {
            customData.get("removeable", out removeable);
        }

        if (script != null)
        {
            script.OnFieldChanged(field);
        }
    }

    /// <summary>
    /// Skipped entirely while hidden. The sheet's frame size is computed lazily on the first draw
    /// after the image loads, using width 0 as the "not yet computed" marker. Example: a
    /// 128-pixel-wide image with animFrames.x 4 gives frames 32 pixels wide.
    /// </summary>
    public void draw()
    {
        if (hidden)
        {
            return;
        }

        effects.draw(EffectDepth.First);

        screenPosition = gc.system.defaultCamera.WorldToScreenPoint(Middle);

        GL.Color(color);

        if (script != null)
        {
            script.OnDraw();
        }

        // Placeables without a sprite still run script drawing and first-depth effects, but draw
        // no animation, last-depth effects or event marker.
        if (data.sprite == string.Empty)
            return;

        if (animSheet.image != null && animSheet.width == 0)
        {
            animSheet.width = animSheet.image.width / (int)data.animFrames.x;
            animSheet.height = animSheet.image.height / (int)data.animFrames.y;

            scaleHeight = animSheet.height / gc.system.scale - 1;

            // Resetting this forces the offset and pivot block below to run with the new sheet
            // size.
            lastCalcAnim = null;
        }

        if (currentAnimation != lastCalcAnim)
        {
            lastCalcAnim = currentAnimation;
            drawOffset = Vector2.zero;

            switch (fixtureType)
            {
                case FixtureType.Floor:
                    drawOffset.y += .1f;
                    break;
                case FixtureType.Ceiling:
                    drawOffset.y -= .1f;
                    break;
                case FixtureType.Left:
                    drawOffset.y -= .1f;
                    break;
                case FixtureType.Right:
                    drawOffset.y -= .1f;
                    break;
                // A table-mounted placeable takes its vertical offset from the placeable on the
                // tile below area[0], if there is one.
                case FixtureType.Table:
                    Placeable placeableU = world.placeableLayer.GetPlaceable(new Point(area[0].x, area[0].y + 1));
                    if (placeableU != null)
                    {
                        drawOffset.y = placeableU.data.tableOffset;
                    }
                    break;
            }

            if (currentAnimation != null)
            {
                currentAnimation.flipX = flipped;
                // Centres the pivot on the frame in world units, so flipping mirrors the sprite
                // about its middle.
                currentAnimation.pivot.x = -(animSheet.width / gc.system.scale) * .5f;
                currentAnimation.pivot.y = -(animSheet.height / gc.system.scale) * .5f;
            }

            // Flipped sprites shift right by the footprint width so they stay over the same tiles.
            if (flipped)
            {
                drawOffset.x += data.requiredArea.x;
            }
        }

        if (currentAnimation != null)
        {
            currentAnimation.draw(area[0].x + drawOffset.x + data.renderOffset.x, area[0].y - scaleHeight + drawOffset.y + data.renderOffset.y, color);
        }

        if (script != null)
        {
            script.OnLastDraw();
        }

        effects.draw(EffectDepth.Last);

        EGame.i.eventMarkerRenderer.add(this);
    }

    /// <summary>
    /// Quest and predefined events are raised only when this process is not a client. Disabled or
    /// hidden placeables ignore activation entirely.
    /// </summary>
    public void Activate(PlayerEntity activator)
    {
        if (disabled || hidden)
            return;

        if (!gc.net.IsClient)
        {
            activator.Stats.quests.SendGameEvent(QuestGameEvent.ActivatedPlaceable, this);

            this.world.predefinedEventManager.SendGameEvent(area[0].x, area[0].y, PredefinedEventGameEvents.ActivatedPlaceable, this);
        }

        if (script != null)
        {
            script.OnActivate(activator);
        }
    }

    AnimationEffect repairEffect;
    AnimationEffect cpuEffect;

    AnimationEffect healthBar;

    public Vector2 screenPosition;

    public Vector2 Middle;

    public bool flipped;

    /// <summary>
    /// Searches for a placement that covers tile (tx,ty) by trying every offset within the
    /// footprint as the anchor. For example, a 2×3 footprint clicked at (10,20) tries (10,20),
    /// (10,21), (10,22), (9,20) and so on, and the first anchor that fits wins. The area array must
    /// already hold requiredArea.x × requiredArea.y entries, because IsValidArea writes into it by
    /// index. The fixture array is reallocated by each validator.
    /// </summary>
    public static bool GetValidFixtureArea(ITerrain world, PlaceableData data, FixtureType type, int tx, int ty, ref Point[] area, ref Point[] fixture)
    {
        switch (type)
        {
            case FixtureType.Floor:
                for (int tileX = 0; tileX < data.requiredArea.x; tileX++)
                {
                    for (int tileY = 0; tileY < data.requiredArea.y; tileY++)
                    {
                        if (IsValidFloor(tx - tileX, ty + tileY, data, world, ref area, ref fixture))
                            return true;
                    }
                }
                break;
            case FixtureType.Ceiling:
                for (int tileX = 0; tileX < data.requiredArea.x; tileX++)
                {
                    for (int tileY = 0; tileY < data.requiredArea.y; tileY++)
                    {
                        if (IsValidCeiling(tx - tileX, ty + tileY, data, world, ref area, ref fixture))
                            return true;
                    }
                }
                break;
            case FixtureType.Left:
                for (int tileX = 0; tileX < data.requiredArea.x; tileX++)
                {
                    for (int tileY = 0; tileY < data.requiredArea.y; tileY++)
                    {
                        if (IsValidLeft(tx - tileX, ty + tileY, data, world, ref area, ref fixture))
                            return true;
                    }
                }
                break;
            case FixtureType.Right:
                for (int tileX = 0; tileX < data.requiredArea.x; tileX++)
                {
                    for (int tileY = 0; tileY < data.requiredArea.y; tileY++)
                    {
                        if (IsValidRight(tx - tileX, ty + tileY, data, world, ref area, ref fixture))
                            return true;
                    }
                }
                break;
            case FixtureType.FloorAndCeiling:
                for (int tileX = 0; tileX < data.requiredArea.x; tileX++)
                {
                    for (int tileY = 0; tileY < data.requiredArea.y; tileY++)
                    {
                        // Both checks must pass; the second call reassigns fixture, so on success
                        // it holds the ceiling points.
                        if (IsValidFloor(tx - tileX, ty + tileY, data, world, ref area, ref fixture) &&
                            IsValidCeiling(tx - tileX, ty + tileY, data, world, ref area, ref fixture))
                            return true;
                    }
                }
                break;
            case FixtureType.LeftAndRight:
                for (int tileX = 0; tileX < data.requiredArea.x; tileX++)
                {
                    for (int tileY = 0; tileY < data.requiredArea.y; tileY++)
                    {
                        if (IsValidLeft(tx - tileX, ty + tileY, data, world, ref area, ref fixture) &&
                            IsValidRight(tx - tileX, ty + tileY, data, world, ref area, ref fixture))
                            return true;
                    }
                }
                break;
            case FixtureType.Background:
                for (int tileX = 0; tileX < data.requiredArea.x; tileX++)
                {
                    for (int tileY = 0; tileY < data.requiredArea.y; tileY++)
                    {
                        if (IsValidBackground(tx - tileX, ty + tileY, data, world, ref area, ref fixture))
                            return true;
                    }
                }
                break;
            case FixtureType.Table:
                for (int tileX = 0; tileX < data.requiredArea.x; tileX++)
                {
                    for (int tileY = 0; tileY < data.requiredArea.y; tileY++)
                    {
                        if (IsValidTable(tx - tileX, ty + tileY, data, world, ref area, ref fixture))
                            return true;
                    }
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Checks that every tile of the footprint, spreading right (+x) and toward lower y from the
    /// anchor, has an empty foreground and no blocking placeable. Tiles are written column by
    /// column, so area[0] is the anchor itself. A failure can leave area partly overwritten.
    /// </summary>
    static bool IsValidArea(int tx, int ty, ITerrain world, PlaceableData data, ref Point[] area)
    {
        int areaIndex = 0;

        for (int tileX = 0; tileX < data.requiredArea.x; tileX++)
        {
            for (int tileY = 0; tileY < data.requiredArea.y; tileY++)
            {
                int x = tx + tileX;
                int y = ty - tileY;

                Placeable placeable = world.GetPlaceable(x, y);

                if ((int)world.GetForeground(x, y) != 0 || (placeable != null && placeable.IsBlocking()))
                    return false;

                area[areaIndex] = new Point(x, y);

                areaIndex++;
            }
        }

        return true;
    }

    /// <summary>
    /// Needs a non-empty, non-system foreground tile in the column just left of the footprint,
    /// beside each of its rows.
    /// </summary>
    static bool IsValidLeft(int tx, int ty, PlaceableData data, ITerrain world, ref Point[] area, ref Point[] fixture)
    {
        if (!IsValidArea(tx, ty, world, data, ref area))
            return false;

        fixture = new Point[(int)data.requiredArea.y];

        for (int tileY = 0; tileY < data.requiredArea.y; tileY++)
        {
            int x = tx - 1;
            int y = ty - tileY;

            if ((int)world.GetForeground(x, y) == 0 || TileRules.IsSystem(world.GetForeground(x, y)))
                return false;

            fixture[tileY] = new Point(x, y);
        }

        return true;
    }

    /// <summary>
    /// Same as IsValidLeft, using the column just past the footprint's right edge.
    /// </summary>
    static bool IsValidRight(int tx, int ty, PlaceableData data, ITerrain world, ref Point[] area, ref Point[] fixture)
    {
        if (!IsValidArea(tx, ty, world, data, ref area))
            return false;

        fixture = new Point[(int)data.requiredArea.y];

        for (int tileY = 0; tileY < data.requiredArea.y; tileY++)
        {
            int x = tx + (int)data.requiredArea.x;
            int y = ty - tileY;

            if ((int)world.GetForeground(x, y) == 0 || TileRules.IsSystem(world.GetForeground(x, y)))
                return false;

            fixture[tileY] = new Point(x, y);
        }

        return true;
    }

    /// <summary>
    /// Needs solid support in the row requiredArea.y below the anchor's y, the first row beyond the
    /// footprint on the side it spreads toward.
    /// </summary>
    static bool IsValidCeiling(int tx, int ty, PlaceableData data, ITerrain world, ref Point[] area, ref Point[] fixture)
    {
        if (!IsValidArea(tx, ty, world, data, ref area))
            return false;

        fixture = new Point[(int)data.requiredArea.x];

        for (int tileX = 0; tileX < data.requiredArea.x; tileX++)
        {
            int x = tileX + tx;
            int y = ty - (int)data.requiredArea.y;

            if ((int)world.GetForeground(x, y) == 0 || TileRules.IsSystem(world.GetForeground(x, y)))
                return false;

            fixture[tileX] = new Point(x, y);
        }

        return true;
    }

    /// <summary>
    /// Needs a background tile behind every footprint tile. The system check looks at the
    /// foreground layer, which IsValidArea has already required to be empty.
    /// </summary>
    static bool IsValidBackground(int tx, int ty, PlaceableData data, ITerrain world, ref Point[] area, ref Point[] fixture)
    {
        if (!IsValidArea(tx, ty, world, data, ref area))
            return false;

        fixture = new Point[(int)data.requiredArea.x * (int)data.requiredArea.y];

        int fixtureIndex = 0;

        for (int tileX = 0; tileX < data.requiredArea.x; tileX++)
        {
            for (int tileY = 0; tileY < data.requiredArea.y; tileY++)
            {
                int x = tx + tileX;
                int y = ty - tileY;

                if ((int)world.GetBackground(x, y) == 0 || TileRules.IsSystem(world.GetForeground(x, y)))
                    return false;
                fixture[fixtureIndex++] = new Point(x, y);
            }
        }

        return true;
    }

    /// <summary>
    /// Needs solid support in the row at ty + 1, directly beyond the anchor row.
    /// </summary>
    static bool IsValidFloor(int tx, int ty, PlaceableData data, ITerrain world, ref Point[] area, ref Point[] fixture)
    {
        if (!IsValidArea(tx, ty, world, data, ref area))
            return false;

        fixture = new Point[(int)data.requiredArea.x];

        for (int tileX = 0; tileX < data.requiredArea.x; tileX++)
        {
            int x = tileX + tx;
            int y = ty + 1;

            if ((int)world.GetForeground(x, y) == 0 || TileRules.IsSystem(world.GetForeground(x, y)))
                return false;

            fixture[tileX] = new Point(x, y);
        }

        return true;
    }

    /// <summary>
    /// Every tile in the row at ty + 1 must belong to one and the same placeable whose data marks
    /// it as a table. The first tile found sets the reference that the others are compared against.
    /// </summary>
    static bool IsValidTable(int tx, int ty, PlaceableData data, ITerrain world, ref Point[] area, ref Point[] fixture)
    {
        if (!IsValidArea(tx, ty, world, data, ref area))
            return false;

        fixture = new Point[(int)data.requiredArea.x];

        Placeable hintPlaceable = null;

        for (int tileX = 0; tileX < data.requiredArea.x; tileX++)
        {
            int x = tileX + tx;
            int y = ty + 1;

            Placeable placeableU = world.GetPlaceable(x, y);

            if (hintPlaceable == null)
            {
                hintPlaceable = placeableU;
            }

            if (placeableU == null || placeableU != hintPlaceable || !placeableU.data.table)
                return false;


            fixture[tileX] = new Point(x, y);

            hintPlaceable = placeableU;
        }

        return true;
    }

    /// <summary>
    /// Returns true only when the player was not already inside, so the script's enter hook fires
    /// once per stay.
    /// </summary>
    public bool OnPlayerEnter(PlayerEntity player)
    {
        if (!occupying.Contains(player))
        {
            occupying.Add(player);

            if (script != null)
                script.OnPlayerEnter(player);

            return true;
        }
        return false;
    }

    public void OnPlayerExit(PlayerEntity player)
    {
        if (occupying.Contains(player))
        {
            occupying.Remove(player);

            if (script != null)
                script.OnPlayerExit(player);
        }
    }

    public void ready()
    {
        if (script != null)
        {
            script.OnWorldReady();
        }
    }

    /// <summary>
    /// Without a game instance, nothing happens. The quest event fires only off-client and only
    /// when a placer is given, so generated placements pass null.
    /// </summary>
    public void OnPlaced(PlayerEntity placer)
    {
        if (EGame.i == null)
            return;

        if (data.placedSound != string.Empty)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(data.placedSound), GetPosition());
        }

        if (!gc.net.IsClient && placer != null)
        {
            placer.Stats.quests.SendGameEvent(QuestGameEvent.PlacedPlaceable, this);
        }

        if (script != null)
            script.OnPlaced(placer);
    }

    public void onGenerated()
    {
        if (script != null)
        {
            script.OnGenerated();
        }
    }

    public void OnAlert(BaseAlertType alert, int x, int y)
    {
        if (script != null)
        {
            script.OnAlert(alert, x, y);
        }
    }

    // IAggroTarget methods

    public bool IsTargetable()
    {
        // Placeables with no health model (maxHealth 0) or disabled placeables are never targets.
        if (maxHealth == 0)
            return false;

        return !disabled;
    }

    public Vector2 GetPosition()
    {
        // Offsets Middle by half a tile, to what is presumably the centre of the tile.
        return Middle + new Vector2(.5f, .5f);
    }

    /// <summary>
    /// Faction 1 for player-faction data, otherwise always 2; the Solid and Blend setters pick the
    /// collide terrain from this value.
    /// </summary>
    public int GetFactionID()
    {
        if (data.playerFaction)
        {
            return 1;
        }
        
        return 2;
    }

    public EoSEntity GetEoSEntity()
    {
        return null;
    }

    public int GetPlaceableUID()
    {
        return UniqueID;
    }

    public float GetStealthModifier()
    {
        return 100;
    }

    /// <summary>
    /// True only when the placeable has a health model and is below full health.
    /// </summary>
    public bool IsDamaged()
    {
        if (maxHealth == 0)
            return false;

        if (health == maxHealth)
            return false;

        return true;
    }

    public void ReceiveUniversalMessage(NetIncomingMessage msg)
    {
        ReceiveMessage(msg);
    }

    public void ReceiveMessage(NetIncomingMessage msg)
    {
        if (script != null)
        {
            script.OnReceiveMessage(msg);
        }
    }

    /// <summary>
    /// Routes the message through the net chunk containing area[0], and does nothing if the world
    /// net or chunk is missing. Universal placeables are also sent through the universal placeable
    /// channel.
    /// </summary>
    public void SendMessage(NetOutgoingMessage msg, bool replicatedToClients = false)
    {
        WorldNet Net = ENet.i.getWorldNet(world.worldID);

        if (Net == null)
            return;

        WorldNetChunk Chunk = Net.getChunk(area[0].x, area[0].y);

        if (Chunk == null)
            return;

        Chunk.MessagePlaceable(this, replicatedToClients, msg);

        if (IsUniversalPlaceable())
            EGame.i.GetUniversalPlaceables().SendMessage(this, msg, replicatedToClients);
    }

    public void OnMouseEnter()
    {
       
    }

    public void OnMouseLeave()
    {
        
    }

    /// <summary>
    /// Unlike Activate, a placeable without a script reports that it cannot be activated.
    /// </summary>
    public bool CanActivate()
    {
        if (disabled || hidden)
            return false;

        if (script != null)
            return script.CanActivate();

        return false;
    }

    public World GetWorld()
    {
        return world;
    }

    public float GetRenderSize()
    {
        // Size grows with tile count: a 6-tile placeable reports 3.
        return area.Length / 2f;
    }

    public void Trigger(PlayerEntity player)
    {
        if (script != null)
            script.OnTrigger(player);
    }

    public void DungeonPlayerEnter(PlayerEntity player)
    {
        if (script != null)
            script.OnDungeonPlayerEnter(player);
    }

    /// <summary>
    /// Dungeon lookups happen only off-client, and only for an alternate world with a non-zero
    /// dungeon ID.
    /// </summary>
    public Dungeon getDungeon()
    {
        if (gc.net.IsClient)
            return null;

        EdgeAlternateWorld alternate = world as EdgeAlternateWorld;

        if (alternate == null)
            return null;

        if (alternate.dungeonID == 0)
            return null;

        Dungeon dungeon = EGame.i.getOverworld().dungeonManager.GetDungeon(alternate.dungeonID);

        return dungeon;
    }

    public DungeonRoom getDungeonRoom()
    {
        Dungeon dungeon = getDungeon();

        if (dungeon == null)
            return null;

        EdgeAlternateWorld alternate = world as EdgeAlternateWorld;

        if (alternate == null)
            return null;

        return dungeon.getRoom(alternate.roomID);
    }

    /// <summary>
    /// Deletes the power node when the placeable is unloaded; Allocated clears the node's save flag
    /// when it is loaded.
    /// </summary>
    public void Deallocated()
    {
        if (piosNode != null)
            piosNode.Remove();

        if (script != null)
            script.OnDeallocated();
    }

    public void Allocated()
    {
        if (getPIOSNode() != null)
            getPIOSNode().save = false;

        if (script != null)
            script.OnAllocated();
    }

    public void OnGUIMessage(string message)
    {
        if (script != null)
            script.OnGUIMessage(message);
    }

    /// <summary>
    /// Requires both a script that opts in and an available universal placeable registry.
    /// </summary>
    public bool IsUniversalPlaceable()
    {
        if (script != null)
            if (EGame.i != null)
                return script.IsUniversalPlaceable() && EGame.i.GetUniversalPlaceables() != null;

        return false;
    }

    public void OnEntityEnter(EoSEntity entity)
    {
        if (script != null)
            script.OnEntityEnter(entity);
    }

    public void OnEntityExit(EoSEntity entity)
    {
        if (script != null)
            script.OnEntityExit(entity);
    }

    /// <summary>
    /// Passes the script the time since the last Sleep call; sleepTime starts at 0 when Sleep has
    /// never run.
    /// </summary>
    public void Wake()
    {
        if (script != null)
            script.Wake((float)(gc.system.Time - sleepTime));
    }

    public void Sleep()
    {
        sleepTime = gc.system.Time;

        if (script != null)
            script.Sleep();
    }

    /// <summary>
    /// A script's hover text takes priority; without one, the data name is used, with an empty
    /// string and a logged error if it is missing.
    /// </summary>
    public string GetHoverText()
    {
        if (script != null)
            return script.GetHoverText();

        if (data.name == null)
        {
            Debug.LogError("Placeable missing name! GUID: " + data.guid);
            return string.Empty;
        }

        return data.name;
    }

    public bool GetFragile()
    {
        if (script != null)
            return script.GetFragile();

        return data.fragile;
    }

    public void OnPredefinedEventStageChanged(PredefinedEvent evt)
    {
        if (script != null)
            script.OnPredefinedEventStageChanged(evt);
    }

    public void OnPredefinedEventStageConditional(PredefinedEvent evt)
    {
        if (script != null)
            script.OnPredefinedEventStageConditional(evt);
    }

    public void OnPredefinedEventActivate(PredefinedEvent evt)
    {
        if (script != null)
            script.OnPredefinedEventActivate(evt);
    }

    public void OnPredefinedEventDeactivate(PredefinedEvent evt)
    {
        if (script != null)
            script.OnPredefinedEventDeactivate(evt);
    }

    /// <summary>
    /// True only for the data entry whose uniqueID is 2135.
    /// </summary>
    public bool IsFormation()
    {
        return data.uniqueID == 2135;
    }
}
