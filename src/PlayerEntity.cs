/*
 * Runs a player avatar as a world entity: it loads the avatar's save into its helper components,
 * then on every frame and physics step it moves, animates, lights and sounds the player and feeds
 * world systems its position. The work is split across helper objects (control, container, stats,
 * network, death, selector, event manager, effects, exposure, animation). update calls them in a
 * fixed order between its own logic and base.update. Most input, UI, sound and camera work runs
 * only when this entity is the local player. Quest events and world spawning run only where
 * gc.net.IsClient is false. Vehicle mounting, a grapple state machine, knockback with a shared 0.5
 * s invulnerability timer, and world changes with teleport effects all change collision and
 * velocity state that update and fixedUpdate later read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Lidgren.Network;
using Jurassic;

public class PlayerEntity : Humanoid {

    public PlayerEffects SFX = new PlayerEffects();
    public PlayerExposurer Exposurer = new PlayerExposurer();
    public PlayerAnimator Animator = new PlayerAnimator();

    public Item trashItem = new Item();
    public Point boundPod = new Point(0, 0);
    public List<Placeable> occupyingPlaceables = new List<Placeable>();

    /// <summary>
    /// Runs for the beam time passed to StartPointDefenseLaser. draw shows the beam while it runs,
    /// and update stops the beam sound once it expires.
    /// </summary>
    private Timer pointDefenseTimer = new Timer(0);
    private Vector2 pointDefenseTarget = Vector2.zero;
    
    /// <summary>
    /// While non-zero, HandleKnockback writes this into vel every frame. update clears it when
    /// bonkTimer expires, so a knockback holds a fixed velocity for up to 0.5 s.
    /// </summary>
    public Vector2 knockBackDirection = Vector2.zero;
    /// <summary>
    /// Reset by receiveHeal for heals that are not plain regeneration. While it runs, update keeps
    /// the ReceivedHealing effect on for the local player.
    /// </summary>
    private Timer showHealingTimer = new Timer(2.0);
    public const float PLACEABLE_REMOVE_TIME = 1f;
    public const  float BONK_POWER = 15f;
    /// <summary>
    /// Sets the gap between exposure warning sounds. update re-arms it with a period that shrinks
    /// as Exposurer.exposureTimer grows.
    /// </summary>
    private Timer exposureTimer = new Timer(0.5);

    public Vector2 grappleTarget = Vector2.zero;
    private float grappleAccel = 200f;
    private float grappleLength = 5f;
    /// <summary>
    /// Destination chosen in StartGrapple. While Extending, grappleTarget is the moving beam tip
    /// and only takes this value once the tip arrives.
    /// </summary>
    private Vector2 grappleStartTarget = Vector2.zero;
    /// <summary>
    /// Velocity held when a pull is cut short in StopGrapple, stamped with lastRemnantTime.
    /// </summary>
    public Vector2 remnantVelocity = Vector2.zero;

    /// <summary>
    /// Reset by OnJump. Slope gravity (gravitySlopeModified) cannot switch back on until 1 s after
    /// the last jump.
    /// </summary>
    private Timer lastJumpTimer = new Timer(1.0);

    public Rift DEBUG_RIFT;   

    public byte partyID;

    public PlaceableManpulator  PlaceableManpulator;
    public PlayerControl        Control;
    public PlayerContainer      Container;
    public PlayerStats          Stats;
    public PlayerNetwork        Network;
    public PlayerDeath          Death;
    public PlayerSelector       Selector;
    public PlayerEventManager   EventManager;
    public Planetoid            parentPlanetoid;
    public Action               doubleTapAction;

    // customData key: the knowledge category of the research item consumed last
    public const string LAST_CONSUMED_RESEARCH_CATEGORY = "LastConsumedResearchCategory";

    public override byte SubjectTypeID
    {
        get { return 5; }
    }

    /// <summary>
    /// On the server this reads the save of the connection linked to this player. Anywhere else it
    /// returns the local avatar save's data, whichever player this entity is.
    /// </summary>
    public CustomData CustomData
    {
        get
        {
            if (ENet.i.IsServer)
            {
                return playerLink.avatarSave.customData;
            }
            else
            {
                return EGame.i.GetAvatarSave().customData;
            }
        }
    }

    /// <summary>
    /// The helper components are built here only when no settings are given. LoadSettings builds
    /// them when Control is still null, so either path leaves them set.
    /// </summary>
    public PlayerEntity(World world, float x, float y, EntitySettings settings)
        : base(world, x, y, settings)
    {
        info.networkScope = NetworkScope.World;
        this.factionID = 1;

                
        if (settings == null)
        {
            PlaceableManpulator = new PlaceableManpulator(this);
            Control = new PlayerControl(this);
            Container = new PlayerContainer(this);
            Stats = new PlayerStats(this);
            Network = new PlayerNetwork(this);
            Death = new PlayerDeath(this);
            Selector = new PlayerSelector(this);
            EventManager = new PlayerEventManager(this);
        }

        invokePlaceableTrigger = true;
    }

    /// <summary>
    /// Removes any existing grapple laser first, so only one laser object per player stays in the
    /// laser manager.
    /// </summary>
    public void SetGrappleLaser(string laserGUID)
    {
        if (grappleLaser != null)
            Laser.Remove(grappleLaser);
        grappleLaser = EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(laserGUID));
    }
    
    public void SetPointDefenseLaser(string laserGUID)
    {
        if (pointDefenseLaser != null)
            Laser.Remove(pointDefenseLaser);
        pointDefenseLaser = EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(laserGUID));
    }

    /// <summary>
    /// Does nothing until SetPointDefenseLaser has supplied a laser. A sound that is already
    /// playing is reused rather than started again.
    /// </summary>
    public void StartPointDefenseLaser(Vector2 target, float beamTime)
    {
        if (pointDefenseLaser == null)
            return;

        pointDefenseTarget = target;
        pointDefenseTimer.set(beamTime);

        if (kitBeamSound == null)
        {
            kitBeamSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("911108334"), pos);
        }
    }

    private Laser grappleLaser;
    private Laser pointDefenseLaser;

    public bool ignoreMovementControls = false;
    private Entity parentController = null;

    #region pilotry

    public Vehicle mounted = null;
    public Vehicle passengerIn = null;
    public Vehicle vehicleCleanup = null;

    public bool allowTool = false;
    public SkiffPad homeSkiff = null;

    /// <summary>
    /// Passenger version of Mount. It keeps the held item when allowTools is true, turns off
    /// collision and physics, and cancels any grapple and active pack. For the local player it also
    /// moves the camera to the vehicle and subscribes the vehicle UI to the vehicle's entity
    /// events. Unlike Mount, it does not check whether a seat is already taken.
    /// </summary>
    public void MountPassenger(Vehicle vehicle, bool allowTools, float slotOffset = 0f)
    {
        if (_killed)
        {
            return;
        }
        
        if (!allowTools)
        {
            Container.SetHeldItem(Item.ItemEmpty);
        }
     
        this.collides = Collides.Never;
        this.mask = CollisionType.None;
        this.checkAgaints = CollisionType.None;
        this.ignorePhysics = true;
        this.allowTool = allowTools;
        passengerIn = vehicle;

        StopGrapple();

        if (Container.IsPackActive())
        {
            Stats.DeactivatePack();
        }

        if (this == EGame.i.getLocalPlayer())
        {
            gc.system.follow = vehicle;
            gc.system.followOffset.x = 0;

            VehicleUIAPI.Mounted(vehicle, false, ((VehicleData)vehicle.data).passengerSlots.Length != 0, new VehicleStats { icon = vehicle.data.icon, health = vehicle.health, maxHealth = vehicle.maxHealth, energy = vehicle.energy, maxEnergy = vehicle.maxEnergy });
            passengerIn.onEntityEvent += onMountEvent;
        }
    }

    public void UnmountPassenger(Vehicle vehicle)
    {
        // Restores the toolbar's selected item and the normal collision setup (Active, mask A,
        // checks Both) that MountPassenger switched off.
        this.Container.SetHeldItem(this.Container.toolbar[this.Container.toolbar.SelectedSlot]);
        this.collides = Collides.Active;
        this.mask = CollisionType.A;
        this.checkAgaints = CollisionType.Both;
        this.ignorePhysics = false;
        this.vehicleCleanup = this.passengerIn;
        this.passengerIn = null;

        if (this == EGame.i.getLocalPlayer())
        {
            gc.system.follow = this;
            gc.system.followOffset.x = 0;

            VehicleUIAPI.Dismounted(vehicle);

            // The handler was only subscribed for the local player, so it is only unsubscribed
            // here. For other players vehicleCleanup keeps the vehicle just left.
            if (this.vehicleCleanup != null)
            {
                this.vehicleCleanup.onEntityEvent -= onMountEvent;
            }

            this.vehicleCleanup = null;
        }
    }

    /// <summary>
    /// Driver seat. It refuses while already driving or once killed, and always empties the hand.
    /// The camera is offset by the vehicle's negative x offset so the view centres on it.
    /// </summary>
    public void Mount(Vehicle vehicle)
    {
        if (mounted != null)
            return;

        if (_killed)
            return;

        Container.SetHeldItem(Item.ItemEmpty);
        this.collides = Collides.Never;
        this.mask = CollisionType.None;
        this.checkAgaints = CollisionType.None;
        this.ignorePhysics = true;
        mounted = vehicle;

        StopGrapple();
        
        if (Container.IsPackActive())
        {
            Stats.DeactivatePack();
        }

        if (this == EGame.i.getLocalPlayer())
        {
            gc.system.follow = mounted;
            gc.system.followOffset.x = -mounted.offset.x;

            VehicleUIAPI.Mounted(vehicle, true, ((VehicleData)vehicle.data).passengerSlots.Length != 0, new VehicleStats { icon = vehicle.data.icon, health = vehicle.health, maxHealth = vehicle.maxHealth, energy = vehicle.energy, maxEnergy = vehicle.maxEnergy });
            mounted.onEntityEvent += onMountEvent;
        }
    }

    public void Unmount()
    {
        if (mounted == null)
            return;

        Container.SetHeldItem(Container.toolbar[Container.toolbar.SelectedSlot]);
        this.collides = Collides.Active;
        this.mask = CollisionType.A;
        this.checkAgaints = CollisionType.Both;
        this.ignorePhysics = false;

        vehicleCleanup = mounted;
        mounted = null;

        if (this == EGame.i.getLocalPlayer())
        {
            gc.system.follow = this;
            gc.system.followOffset.x = 0;

            VehicleUIAPI.Dismounted(vehicleCleanup);

            if (vehicleCleanup != null)
            {
                vehicleCleanup.onEntityEvent -= onMountEvent;
            }
            
            vehicleCleanup = null;
        }
    }

    /// <summary>
    /// Pushes the vehicle's current health and energy to the vehicle UI on any entity event. It
    /// returns true.
    /// </summary>
    bool onMountEvent(Entity entity, EntityEvent evt, object parameter)
    {
        VehicleUIAPI.UpdateStats(new VehicleStats { health = entity.health, maxHealth = entity.maxHealth, energy = entity.energy, maxEnergy = entity.maxEnergy });

        return true;
    }
#endregion

    private Vector2 aim = Vector2.zero;

    private Vector2 mousePosition = Vector2.zero;

    private PredefinedEvent[] nearPredefinedEvents = new PredefinedEvent[64];
    private PredefinedEvent nearestEvent;

    /// <summary>
    /// Jumping drops the extra slope gravity at once and restarts the 1 s delay before update may
    /// turn it on again.
    /// </summary>
    public void OnJump()
    {        
        if (EGame.i.getLocalPlayer() == this)
        {
            SteamAPI.CSteamAchievements_ProgressStat("ACH_JUMPSCARE");
        }

        lastJumpTimer.reset();

        if (gravitySlopeModified)
        {
            gravitySlopeModified = false;
        }
    }

    bool controllerMode = false;

    /// <summary>
    /// Players in any vehicle seat or in the Downed state cannot be targeted.
    /// </summary>
    public override bool IsTargetable()
    {
        if ((mounted != null) || (passengerIn != null))
        {
            return false;
        }

        return !Death.Downed;
    }

    public float GetStealthModifier()
    {
        return Stats.attributes[PlayerAttribute.StealthModifier];
    }

    /// <summary>
    /// The order matters here. Vitals are set to 1 as placeholders before the save loads, and the
    /// save's appearance fields are copied into the settings before base.LoadSettings reads them.
    /// The name is applied after the base call so the save's name wins. Full health, energy and
    /// shield are granted only after SetupArmor has set the maxima.
    /// </summary>
    public override void LoadSettings(EntitySettings settings)
    {
        if (Control == null)
        {
            PlaceableManpulator = new PlaceableManpulator(this);
            Control = new PlayerControl(this);
            Container = new PlayerContainer(this);
            Stats = new PlayerStats(this);
            Network = new PlayerNetwork(this);
            Death = new PlayerDeath(this);
            Selector = new PlayerSelector(this);
            EventManager = new PlayerEventManager(this);
        }

        PlayerEntitySettings playerSettings = (PlayerEntitySettings)settings;

        health = 1;
        maxHealth = 1;
        energy = 1;
        maxEnergy = 1;

        Container.LoadAvatar(playerSettings.save);
        Stats.SetDefaultAttributes();

        // On a client the stats come from the local avatar save, not from the settings' save. On
        // server or offline they come from the save carried in the settings.
        if (gc.net.IsClient)
        {
            Stats.LoadAvatar(EGame.i.GetAvatarSave());
        }
        else
        {
            Stats.LoadAvatar(playerSettings.save);
        }

        if (playerSettings.save != null)
        {
            boundPod = playerSettings.save.cryoPod;
            playerSettings.headGUID = playerSettings.save.head;
            playerSettings.hairGUID = playerSettings.save.hair;
            playerSettings.hairColorGUID = playerSettings.save.hairColor;
            playerSettings.accessoryGUID = playerSettings.save.accessory;
            playerSettings.isMale = playerSettings.save.isMale;
        }

        base.LoadSettings(settings);

        if (playerSettings.save != null)
        {
            name = playerSettings.save.name;
        }

        entityTypeID = 2;
        wasGravityFactor = 1f;
        gravityFactor = 1f;
        friction = new Vector2(60f, 0f);
        maxVel = new Vector2(10f, 80f);

        Container.SetupArmor();

        health = maxHealth;
        energy = maxEnergy;
        shield = maxShield;
        nearEntityRange = Stats.attributes[PlayerAttribute.GatherDistance];

        this.collides = Collides.Active;
        this.mask = CollisionType.A;
        this.checkAgaints = CollisionType.Both;
        showHelmet = false;

        SFX.Setup(this, effects);

        if (EOSWorld != null)
        {
            torchLight = EOSWorld.nLighting.CreatePointLight(pos, 8f, 0f);
            // Starting brightness is Luminosity clamped to 0–255 and divided by 128. update
            // recalculates brightness and radius every frame.
            attrLight = EOSWorld.nLighting.CreatePointLight(pos, 5f, Mathf.Clamp(Stats.attributes[PlayerAttribute.Luminosity], 0f, 255f) / 128f);
        }

        if (!gc.net.IsClient)
        {
            gc.system.follow = this;
        }

        // Quests and billboard are set up only when there is no network connection.
        if (!gc.net.IsConnected)
        {
            Stats.quests.Setup(this);
            Container.billboard.Setup(this);
        }

        if (EGame.i.getLocalPlayer() == this)
        {
            visible = false;
        }
    }

    /// <summary>
    /// Activating an incapacitated player on a client starts the activator's resurrection of this
    /// player.
    /// </summary>
    public override void Activate(PlayerEntity activator)
    {
        if (Death.Incapped && gc.net.IsClient)
        {
            activator.Death.DoingResurrect(this);
        }
    }

    /// <summary>
    /// Remote players, and every player on the server, use the networked target. For the local
    /// player a right stick beyond a 0.2 dead zone switches to controller mode, and any screen
    /// mouse movement switches back. In controller mode the target is the muzzle plus aim. The
    /// stick value is scaled by 10, so a full tilt aims up to about 10 units out. Once the stick is
    /// released, aim is normalized and stays 1 unit out in the last direction.
    /// </summary>
    public override Vector2 GetTargetPosition()
    {
        if ((EGame.i.getLocalPlayer() != this)|| gc.net.IsServer)
        {
            return Network.targetPosition;
        }

        Vector2 vec = Vector2.zero;
        vec.x = EGame.i.keyMapper.currentGamePad.ThumbSticks.Right.X;
        vec.y = -EGame.i.keyMapper.currentGamePad.ThumbSticks.Right.Y;

        if (vec.magnitude > 0.2f)
        {
            vec *= 10;
            aim = vec;
            controllerMode = true;
        }
        else
        {
            aim.Normalize();
        }

        if (mousePosition.x != gc.system.ScreenMousePosition.x ||
            mousePosition.y != gc.system.ScreenMousePosition.y)
        {
            controllerMode = false;
        }
        mousePosition = gc.system.ScreenMousePosition;

        if (!controllerMode)
        {
            return gc.system.WorldMousePosition;
        }
        else
        {
            return GetMuzzlePosition() + aim;
        }
    }

    /// <summary>
    /// Same input handling as GetTargetPosition. In mouse mode it also keeps the aim point out of
    /// the body: with the cursor at (10,5) and pos at (10.5,5), not flipped, the distance is under
    /// 2, so it returns (12,5). When flipped it returns (8,5).
    /// </summary>
    public override Vector2 GetAimingPosition()
    {
        if ((EGame.i.getLocalPlayer() != this) || gc.net.IsServer)
        {
            return Network.targetPosition;
        }

        Vector2 vec = Vector2.zero;
        vec.x = EGame.i.keyMapper.currentGamePad.ThumbSticks.Right.X;
        vec.y = -EGame.i.keyMapper.currentGamePad.ThumbSticks.Right.Y;

        if (vec.magnitude > 0.2f)
        {
            vec *= 10;
            aim = vec;
            controllerMode = true;
        }
        else
        {
            aim.Normalize();
        }

        if (mousePosition.x != gc.system.ScreenMousePosition.x ||
            mousePosition.y != gc.system.ScreenMousePosition.y)
        {
            controllerMode = false;
        }
        mousePosition = gc.system.ScreenMousePosition;

        if (!controllerMode)
        {
            if (!flipX)
            {
                if (Vector2.Distance(gc.system.WorldMousePosition, pos) < 2)
                {
                    return new Vector2(gc.system.WorldMousePosition.x + 2, gc.system.WorldMousePosition.y);
                }
            }
            else
            {
                if (Vector2.Distance(gc.system.WorldMousePosition, pos) < 2)
                {
                    return new Vector2(gc.system.WorldMousePosition.x - 2, gc.system.WorldMousePosition.y);
                }
            }

            return gc.system.WorldMousePosition;
        }
        else
        {
            return GetMuzzlePosition() + aim;
        }
    }

    public void Reload()
    {
        Container.ReloadTool();
    }

    public PredefinedEvent getNearestPredefinedEvent()
    {
        return nearestEvent;
    }

    Biome lastBiome = Biome.None;

    /// <summary>
    /// Builds a box of xrange by yrange around the start point, clamped to the world. With xstart
    /// 100 and xrange 60 that gives x1 70 and x2 130. On a client it fails if any of the four
    /// corner chunks is known to the network layer but not yet ready. Server and offline always
    /// pass.
    /// </summary>
    private bool ChunkAwake(int xstart, int ystart, int xrange, int yrange)
    {
        int x1 = Mathf.Clamp(xstart - xrange / 2, 0, currentWorld.width);
        int y1 = Mathf.Clamp(ystart - yrange / 2, 0, currentWorld.height);
        int x2 = Mathf.Clamp(xstart + xrange / 2, 0, currentWorld.width);
        int y2 = Mathf.Clamp(ystart + yrange / 2, 0, currentWorld.height);

        xrange += 30; 
        yrange += 30;
        
        if (gc.net.IsClient)
        {
            WorldNetChunk nwc;
            if (ENet.i.getWorldNetChunk(x1, y1, currentWorld.worldID, out nwc) && (!nwc.chunkReady))
            {
                return false;
            }
            
            if (ENet.i.getWorldNetChunk(x2, y1, currentWorld.worldID, out nwc) && (!nwc.chunkReady))
            {
                return false;
            }
        
            if (ENet.i.getWorldNetChunk(x2, y2, currentWorld.worldID, out nwc) && (!nwc.chunkReady))
            {
                return false;
            }
        
            if (ENet.i.getWorldNetChunk(x1, y2, currentWorld.worldID, out nwc) && (!nwc.chunkReady))
            {
                return false;
            }
        }
        

        return true;
    }

    /// <summary>
    /// Per-frame step. Control.Update runs first because it fills movementCommand, which the
    /// animator then needs. The helper components update before base.update. Grapple, parent
    /// movement and knockback run after base.update, and knockback comes last so it overrides other
    /// velocity changes. A client's local player sends its network update last, after all of this
    /// frame's changes.
    /// </summary>
    public override void update()
    {
        if (vel != Vector2.zero && EGame.i.getLocalPlayer() == this)
        {
            PIOSAPI.ClosePlaceablePIOS();
        }

        if (EOSWorld != null)
        {
            // Keeps the position inside the world bounds so the integer casts below stay in range
            // for tile and sector lookups.
            pos.x = Mathf.Clamp(pos.x, 0, EOSWorld.width);
            pos.y = Mathf.Clamp(pos.y, 0, EOSWorld.height);

            if (EGame.i.getLocalPlayer() == this)
            {
                Biome biome = EOSWorld.GetBiome((int)pos.x, (int)pos.y);
                // Achievements fire only on entering the biome, because lastBiome is compared with
                // the current biome.
                if (biome == Biome.Comet && lastBiome != Biome.Comet)
                {
                    SteamAPI.CSteamAchievements_SetAchievement("ACH_ROCKSTAR");
                }
                if (biome == Biome.Dirtball && lastBiome != Biome.Dirtball)
                {
                    SteamAPI.CSteamAchievements_SetAchievement("ACH_MARTIAN");
                }
            }

            // Sector and event tracking run for every player on the server or offline. On a client
            // they run only for the local player, and only once ChunkAwake confirms the
            // surrounding chunks have arrived.
            if (!gc.net.IsClient || EGame.i.getLocalPlayer() == this)
            {
                if (ChunkAwake((int)pos.x, (int)pos.y, gc.system.xRange, gc.system.yRange))
                {
                    EOSWorld.placeableLayer.UpdatePlayerSectors(new Point((ushort)pos.x, (ushort)pos.y), EOSWorld);
                    EOSWorld.predefinedEventManager.UpdatePlayerIntersectEvents((int)pos.x, (int)pos.y, ref nearPredefinedEvents, ref nearestEvent);
                }

                if (!gc.net.IsServer)
                {
                    EOSWorld.nLighting.UpdatePlayerIntersectSector((int)pos.x, (int)pos.y);
                }

                if (!gc.net.IsClient)
                {
                    EOSWorld.spawner.UpdatePlayerIntersectSector((int)pos.x, (int)pos.y);
                }

                if (EGame.i.getLocalPlayer() == this)
                {
                    TaskUIAPI.OnPredefinedEventUpdate(nearestEvent);
                }
            }
        }

        if (DEBUG_RIFT != null)
        {
            DEBUG_RIFT.Point = new Point(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y));
        }

        if (Network.namePlate != null)
        {
            Network.namePlate.position = GetPosition() + new Vector2(0, -2.5f);
        }

        if (bonkTimer.expired())
        {           
            this.SFX.ToggleEffect(PlayerEffect.DamageWarn, false);
            knockBackDirection = Vector2.zero;
        }

        // Slope gravity turns on when the player stands without the pack, has not jumped in the
        // last second, and is not being pulled by the grapple. fixedUpdate then multiplies gravity
        // by 16 to keep the player on the ground. Leaving the ground or starting the pack turns it
        // off again.
        if (!gravitySlopeModified && standing && !Container.IsPackActive() && lastJumpTimer.expired() 
            && grappleState != GrapplingStates.Pulling)
        {
            gravitySlopeModified = true;
        }

        if (gravitySlopeModified)
        {
            if (!standing || Container.IsPackActive())
            {
                gravitySlopeModified = false;
            }
        }

        bool movementCommand = false;
        if (EGame.i.getLocalPlayer() == this)
        {
            Control.Update(this, ref movementCommand);
        }

        this.updatePlaceableOccupation();
        this.GatherItems();
        this.PlaceableManpulator.Update();
        this.Container.Update();
        this.Stats.Update();
        this.Animator.Update(this, movementCommand);

        if (torchLight != null)
        {
            torchLight.Position = GetMuzzlePosition();
        }

        if (attrLight != null)
        {
            // Luminosity 150 gives full brightness, and the radius grows 1 unit per 75 Luminosity,
            // so Luminosity 75 gives radius 6. The light sits 2 units left of the body when
            // flipped.
            attrLight.brightness = Mathf.Clamp(Stats.attributes[PlayerAttribute.Luminosity] / 150, 0, 1);
            attrLight.radius = (5 + Stats.attributes[PlayerAttribute.Luminosity] / 75);
            Vector2 pPos = GetPosition();
            pPos.x = GetPosition().x + (Flipped ? -2 : 0);
            attrLight.Position = pPos;
        }

        Exposurer.Update(this, parentPlanetoid);

        base.update();

        if (kitBeamSound != null)
        {
            kitBeamSound.Position = pos;
            if (pointDefenseTimer.expired())
            {
                kitBeamSound.Stop();
                kitBeamSound = null;
            }
        }

        if (Death.Incapped || Death.Downed)
        {
            SFX.ToggleEffect(PlayerEffect.FallWarn, false);
        }

        if (EGame.i.getLocalPlayer() == this)
        {
            this.Death.Update();
            this.Selector.Update();
            this.EventManager.Update();
            
            if (!Death.Incapped && !Death.Downed)
            {
                // The fall warning appears only above 40 downward speed and while not in a
                // vehicle. Incapacitated or downed players always have it off (set above).
                if (vel.y > 40 && mounted == null && passengerIn == null)
                {
                    SFX.ToggleEffect(PlayerEffect.FallWarn, true);
                }
                else
                {
                    SFX.ToggleEffect(PlayerEffect.FallWarn, false);
                }

                if (showHealingTimer.expired())
                {
                    SFX.ToggleEffect(PlayerEffect.ReceivedHealing, false);
                }
                else
                {
                    SFX.ToggleEffect(PlayerEffect.ReceivedHealing, true);
                }
            }

            // A footstep sound starts only while walking on the ground for two frames in a row,
            // and never over one that is still playing. Landing plays the landing variant once.
            if (standing && wasStanding && vel.x != 0)
            {
                if (stepSound == null || stepSound.done)
                {
                    stepSound = gc.system.sound.Play(GetCurrentTileSound(false), pos);
                }
            }

            if (standing && !wasStanding)
            {
                gc.system.sound.Play(GetCurrentTileSound(true), pos);
            }

            if (vel.y > 40)
            {
                if (fallSound == null || fallSound.done)
                {
                    fallSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("911107017"), pos);
                    fallSound.loop = true;
                }
                else
                {
                    fallSound.loop = true;
                    fallSound.Position = pos;
                }
            }
            else
            {
                if (fallSound != null)
                {
                    fallSound.Stop();
                    fallSound = null;
                }
            }

            if (Death.Downed)
            {
                if (downedSound == null || downedSound.done)
                {
                    downedSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("911108148"), pos);
                    downedSound.loop = true;
                }
                else
                {
                    downedSound.Position = pos;
                }
            }
            else
            {
                if (downedSound != null)
                {
                    downedSound.Stop();
                    downedSound = null;
                }
            }

            if (Exposurer.becomingExposed || Exposurer.exposed)
            {
                // The warning repeats faster as exposure builds. With exposureTimer 5 the interval
                // is (10-5)/10 = 0.5 s, and from exposureTimer 8 onward it stays at the 0.2 s
                // floor.
                if (exposureTimer.expired())
                {
                    exposureTimer.set(Mathf.Max((10 - Exposurer.exposureTimer) / 10f, 0.2f));
                    gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("911106769"), pos);
                }
            }
        }

        HandleGrapple();
        HandleParentMovement();
        HandleKnockback();
        
        if (gc.net.IsClient && EGame.i.getLocalPlayer() == this)
        {
            Network.SendUpdate();
        }
    }

    private float lastVelY = 0;
    public float wasGravityFactor = 0;
    public bool wasStanding = false;
    public bool flying = false;
    public bool debugViewMode = false;

    public PlayerLink playerLink = null;

    DynamicPointLight torchLight, attrLight;
    float torchLightAmount, torchLightRadius;

    SoundInstance stepSound, fallSound, downedSound, kitBeamSound;

    /// <summary>
    /// Physics step. Vehicle seats copy the vehicle's vertical speed, and a locked control freezes
    /// vertical motion unless the player is Downed. futureY stores the vertical speed before this
    /// step's gravity, and the next step uses it as lastVelY to judge landings.
    /// </summary>
    public override void fixedUpdate()
    {
        if (mounted != null)
        {
            vel.y = mounted.vel.y;
        }
        if (passengerIn != null)
        {
            vel.y = passengerIn.vel.y;
        }

        if (Control.IsLocked() && !Death.Downed)
        {
            vel.y = 0;
        }

        float futureY = vel.y;

        if (mounted == null)
        {
            if (this.gravitySlopeModified)
            {
                vel.y += currentWorld.gravity * Time.fixedDeltaTime * gravityFactor * 16;
            }
            else
            {
                vel.y += currentWorld.gravity * Time.fixedDeltaTime * gravityFactor;
            }

            // Landing faster than 10 kicks up smoke, and above 40 it also deals true damage scaled
            // between 40 and maxVel.y. With lastVelY 60, maxVel.y 80 and maxHealth 100, the damage
            // is (60-40)/(80-40)×100 = 50 before FallDamageModifier.
            if (standing && !wasStanding && lastVelY > 10)
            {
                SFX.DoLandSmoke();

                if (lastVelY > 40)
                {
                    int amount = Mathf.RoundToInt(((lastVelY - 40) / (maxVel.y - 40)) * maxHealth);
                    if (Stats != null)
                    {
                        amount = (int)(amount * Stats.attributes[PlayerAttribute.FallDamageModifier]);
                        if (amount >= health && this == EGame.i.getLocalPlayer())
                        {
                            SteamAPI.CSteamAchievements_ProgressStat("ACH_KILLERJOKE");
                        }
                        receiveDamage(DamageType.True, amount, this);
                    }
                }
            }
        }
        else
        {
            // Vehicle landing damage is worked out only where gc.net.IsClient is false, and it
            // goes to the vehicle. The threshold scales with the square root of the vehicle's
            // gravity factor: with gravityFactor 4 it becomes 80. previousYVel is refreshed every
            // step so the next landing can be measured.
            if (!gc.net.IsClient)
            {
                if (mounted.standing)
                {
                    float vehicleGravity = Mathf.Sqrt(mounted.gravityFactor);

                    if (mounted.previousYVel > 40 * vehicleGravity)
                    {
                        if (Stats != null)
                        {
                            int damageAmount = Mathf.RoundToInt((mounted.previousYVel - 40 * vehicleGravity) / (mounted.maxVel.y - 40 * vehicleGravity) * maxHealth * this.mounted.fallingDamageModifier);
                            damageAmount = (int)(damageAmount * Stats.attributes[PlayerAttribute.FallDamageModifier]);

                            mounted.receiveDamage(DamageType.True, damageAmount, this, DamageInfo.None, gc.net.IsConnected);
                        }
                    }
                }

                if (mounted != null)
                {
                    mounted.previousYVel = mounted.vel.y;
                }
            }        
        }

        lastVelY = futureY;
        wasGravityFactor = gravityFactor;
        wasStanding = standing;

        base.fixedUpdate();
    }

    /// <summary>
    /// Scans every tile cell under the body, size rounded up plus one in each direction from the
    /// floored position. OnPlayerEnter runs for each cell every frame, and a placeable joins
    /// occupyingPlaceables only the first time it accepts. Anything under the body counts as
    /// current even if it refused, so it is not exited. Exits are gathered in a separate list
    /// because removing from occupyingPlaceables while iterating it would throw.
    /// </summary>
    public void updatePlaceableOccupation()
    {
        List<Placeable> currentPlaceables = new List<Placeable>();
        for (int x = 0; x < Mathf.CeilToInt(size.x) + 1; x++)
        {
            for (int y = 0; y < Mathf.CeilToInt(size.y) + 1; y++)
            {
                int xp = x + Mathf.FloorToInt(pos.x);
                int yp = y + Mathf.FloorToInt(pos.y);

                if (EOSWorld != null)
                {
                    Placeable p = (Placeable)EOSWorld.placeableLayer.GetPlaceable(new Point(xp, yp));
                    // Add if not already occupied
                    if (!currentPlaceables.Contains(p))
                    {
                        currentPlaceables.Add(p);
                    }

                    if (p != null)
                    {
                        if (p.OnPlayerEnter(this))
                        {
                            // Add if not already occupied
                            if (!occupyingPlaceables.Contains(p))
                            {
                                if (!gc.net.IsClient)
                                {
                                    this.Stats.quests.SendGameEvent(QuestGameEvent.EnteredPlaceable, p);
                                }

                                lock (occupyingPlaceables)
                                {
                                    occupyingPlaceables.Add(p);
                                }
                            }
                        }
                    }
                }
            }
        }

        List<Placeable> exited = new List<Placeable>();

        // Iterate through previous placeables and check if they were passed over
        foreach (Placeable p in occupyingPlaceables)
        {
            if (!currentPlaceables.Contains(p))
            {
                exited.Add(p);
            }
        }

        foreach (Placeable p in exited)
        {
            if (!gc.net.IsClient)
            {
                this.Stats.quests.SendGameEvent(QuestGameEvent.ExitedPlaceable, p);
            }

            lock (occupyingPlaceables)
            {
                occupyingPlaceables.Remove(p);
            }

            p.OnPlayerExit(this);
        }
    }
    
    /// <summary>
    /// Grabs at most one world item per frame: the first one the container can take. A null entry
    /// ends the scan.
    /// </summary>
    public void GatherItems()
    {
        foreach(Entity e in nearEntities)
        {
            if (e == null)
                return;
            
            if (e.entityTypeID == EntityType.WorldItem /*worlditem*/) {
                    WorldItem w = (WorldItem)e;
                    
                    if (Container.CanReceive(w.item))
                    {
                        w.Grabbing(this);
                        return;
                    }
            }
        }
    }

    /// <summary>
    /// Players in a vehicle are not drawn at all. Both lasers start at the body's centre. The
    /// grapple beam shows in any state but Off, and the point-defense beam shows while its timer
    /// runs.
    /// </summary>
    public override void draw()
    {
        if ((mounted != null) || (passengerIn != null))
        {
            return;
        }

        if (grappleLaser != null)
        {
            if (grappleState != GrapplingStates.Off)
            {
                grappleLaser.SetPosition(pos.x + size.x / 2, pos.y + size.y / 2, grappleTarget.x, grappleTarget.y);
                grappleLaser.SetEndHit(true);
                grappleLaser.SetVisible(true);
            }
            else
            {
                grappleLaser.SetVisible(false);
            }
        }

        if (pointDefenseLaser != null)
        {
            if (!pointDefenseTimer.expired())
            {
                pointDefenseLaser.SetPosition(pos.x + size.x / 2, pos.y + size.y / 2, pointDefenseTarget.x, pointDefenseTarget.y);
                pointDefenseLaser.SetEndHit(true);
                pointDefenseLaser.SetVisible(true);
            }
            else
            {
                pointDefenseLaser.SetVisible(false);
            }
        }

        if (EGame.i.getLocalPlayer() == this)
        {
            this.Selector.Draw();
        }

        this.DrawBody();
        this.Chat.Draw();
    }

    /// <summary>
    /// The pack is drawn first, behind the body, and the container's drawing is layered on top of
    /// it.
    /// </summary>
    public void DrawBody()
    {
        this.Stats.DrawPack();
        base.draw();
        this.Container.Draw();
    }

    public void RemoveNamePlate()
    {
        if (Network.namePlate != null)
        {
            Network.namePlate.removed = true;            
            Network.namePlate = null;
        }
    }

    /// <summary>
    /// The base packet content is written first, then the player-specific fields. ReceivePacket and
    /// OnReceiveMessage read them back in the same order.
    /// </summary>
    public override void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        base.CreatePacket(eventType, evt);

        this.Network.CreatePacket(eventType, evt, this);
    }

    public override void OnReceiveMessage(NetIncomingMessage msg)
    {
        base.OnReceiveMessage(msg);
        this.Network.ReceiveMessage(msg);
    }

    public override void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        base.ReceivePacket(eventType, evt);
        this.Network.ReceivePacket(eventType, evt, this);
    }

    /// <summary>
    /// The local player on a non-server instance also silences every playing sound on exit.
    /// </summary>
    public void OnExit()
    {
        Container.OnExit();

        if (!gc.net.IsServer && (EGame.i.getLocalPlayer() == this))
        {
            gc.system.sound.StopAllSounds();
        }
    }

    #region netgrapple

    public GrapplingStates grappleState = GrapplingStates.Off;
    private float lastGrappleDistance;
    private double grappleStartTime;
    private float grappleBeamSpeed;

    public double lastRemnantTime = 0;
    public bool gravitySlopeModified;

    public void RemoveHolopetFromWorld()
    {
        this.Container.RemoveHolopetFromWorld();
    }
    
    /// <summary>
    /// Ignored while seated in a vehicle or while any grapple state other than Off is active. The
    /// beam's travel time is 0.75 × distance / length: a target 10 away with length 5 takes 1.5
    /// time units to reach. A client sends the start to the network unless serverMsg says the call
    /// came from there.
    /// </summary>
    public void StartGrapple(Vector2 dest, float accel, float length, bool serverMsg = false)
    {
        if ((mounted != null) || (passengerIn != null))
        {
            return;
        }

        if (grappleState != GrapplingStates.Off)
        {
            return;
        }

        grappleState = GrapplingStates.Extending;
        grappleStartTime = gc.system.Time;
        grappleStartTarget = dest;
        grappleAccel = accel;
        grappleLength = length;
        grappleBeamSpeed = 0.75f * Vector2.Distance(pos, dest) / grappleLength;

        SoundData sound = EGame.i.getDatabase().getTangible<SoundData>("911108162");
        gc.system.sound.Play(sound, pos);

        if (gc.net.IsClient && !serverMsg)
        {
            Network.StartGrapple(dest, accel, length);
        }
    }

    /// <summary>
    /// Stopping while pulling fast downward applies the same fall-damage formula as landing and
    /// zeroes the vertical speed. Extending and Pulling both switch to Retracting with a beam time
    /// of 0.5 × distance / length. A pull also keeps its velocity as remnantVelocity, drops
    /// horizontal acceleration and any upward acceleration, and stamps lastRemnantTime. Calls in
    /// Retracting or Off change nothing locally.
    /// </summary>
    public void StopGrapple(bool serverMsg = false)
    {
        if (gc.net.IsClient && !serverMsg)
        {
            Network.StopGrapple();
        }

        if (grappleState == GrapplingStates.Pulling)
        {
            if (vel.y > 40)
            {
                int amount = Mathf.RoundToInt((vel.y - 40) / (maxVel.y - 40) * maxHealth);
                if (Stats != null)
                {
                    amount = (int)(amount * Stats.attributes[PlayerAttribute.FallDamageModifier]);
                    receiveDamage(DamageType.True, amount, this);
                    vel.y = 0;
                }
            }
        }

        Vector2 playerPos = pos + size / 2;
        switch (grappleState)
        {
            case GrapplingStates.Extending:
                grappleState = GrapplingStates.Retracting;
                grappleBeamSpeed = 0.5f * Vector2.Distance(playerPos, grappleTarget) / grappleLength;
                grappleStartTime = gc.system.Time;
                break;
            case GrapplingStates.Pulling:
                grappleState = GrapplingStates.Retracting;
                grappleBeamSpeed = 0.5f * Vector2.Distance(playerPos, grappleTarget) / grappleLength;
                grappleStartTime = gc.system.Time;
                remnantVelocity = vel;
                this.accel.x = 0;

                if (this.accel.y < 0)
                {
                    this.accel.y = 0;
                }

                lastRemnantTime = gc.system.Time;
                break;
        }
    }

    /// <summary>
    /// Grapple state machine, run once per update. The beam extends until its tip is within 1 of
    /// the destination (then Pulling) or gets farther than grappleLength from the player (then
    /// Retracting). It retracts until it is within 1 of the player (then Off). A pull ends on
    /// death, on passing 2 × length, or when the anchor tile stops being solid.
    /// </summary>
    public void HandleGrapple()
    {
        if (EGame.i.keyMapper.IsPressed("kbd500110135"))
        {
            StopGrapple();
        }

        Vector2 playerPos = pos + size / 2;
        switch (grappleState)
        {
            case GrapplingStates.Off:
                ignoreGravity = false;
                // Brings maxVel.x back down by 5 per unit of tick after Pulling raised it to 50.
                // For example, 50 with tick 0.016 becomes 49.92.
                maxVel.x = Mathf.Clamp(maxVel.x, 10, maxVel.x - gc.system.tick * 5);
                break;
            case GrapplingStates.Extending:
                ignoreGravity = false;
                maxVel.x = Mathf.Clamp(maxVel.x, 10, maxVel.x - gc.system.tick * 5);
                grappleTarget = Vector2.Lerp(playerPos, grappleStartTarget, (float)((gc.system.Time - grappleStartTime) / grappleBeamSpeed));
                if (Vector2.Distance(grappleTarget, grappleStartTarget) < 1f)
                {
                    grappleState = GrapplingStates.Pulling;
                    grappleTarget = grappleStartTarget;

                    SoundData sound = EGame.i.getDatabase().getTangible<SoundData>("911108419");
                    gc.system.sound.Play(sound, grappleStartTarget);
                }
                else if (Vector2.Distance(playerPos, grappleTarget) > grappleLength)
                {
                    grappleState = GrapplingStates.Retracting;
                    grappleBeamSpeed = 0.5f * Vector2.Distance(playerPos, grappleTarget) / grappleLength;
                    grappleStartTime = gc.system.Time;
                }
                break;
            case GrapplingStates.Retracting:
                ignoreGravity = false;
                maxVel.x = Mathf.Clamp(maxVel.x, 10, maxVel.x - gc.system.tick * 5);
                grappleTarget = Vector2.Lerp(grappleTarget, playerPos, (float)((gc.system.Time - grappleStartTime) / grappleBeamSpeed));
                if (Vector2.Distance(playerPos, grappleTarget) < 1f)
                {
                    grappleState = GrapplingStates.Off;
                }
                break;
            case GrapplingStates.Pulling:
                if (_killed || health == 0 || Vector2.Distance(pos, grappleTarget) > 2 * grappleLength)
                {
                    StopGrapple();
                    grappleState = GrapplingStates.Off;
                }
                else
                {
                    if (!EOSWorld.IsTile(true, (int)grappleTarget.x, (int)grappleTarget.y))
                    {
                        grappleState = GrapplingStates.Retracting;
                        grappleBeamSpeed = 0.5f * Vector2.Distance(playerPos, grappleTarget) / grappleLength;
                        grappleStartTime = gc.system.Time;
                        break;
                    }

                    ignoreGravity = true;
                    maxVel.x = 50;

                    float distance = Vector2.Distance(playerPos, grappleTarget);
                    // Within 3 units of the anchor the pull stops accelerating, and it releases if
                    // there is solid ground 3 tiles below pos. Farther out, acceleration is the
                    // per-tick lerp step toward the anchor times grappleAccel, so it shrinks as
                    // the player closes in.
                    if (distance < 3)
                    {
                        if (EOSWorld.IsTile(true, (int)pos.x, (int)pos.y + 3))
                        {
                            StopGrapple();
                        }

                        accel.x = 0;
                        accel.y = 0;
                    }
                    else
                    {
                        lastGrappleDistance = distance;

                        Vector2 newPos = Vector2.Lerp(pos, grappleTarget, gc.system.tick * .7f);
                        accel.x = (newPos.x - pos.x) * grappleAccel;
                        accel.y = (newPos.y - pos.y) * grappleAccel;

                        if (distance < 6 && lastTerrainTrace.collision.x)
                        {
                            accel.y = 0;
                            vel.y = 0;
                        }
                    }

                    // vel.y grows downward, so this caps upward speed during a pull at 50.
                    if (vel.y < -50)
                    {
                        vel.y = -50;
                    }
                }
                break;
        }
    }
    #endregion

    /// <summary>
    /// While a controller entity is set, the player copies its velocity every frame. The link ends
    /// when that controller is killed or reaches zero health.
    /// </summary>
    private void HandleParentMovement()
    {
        if (parentController != null)
        {
            vel = parentController.vel;

            if (parentController._killed ||
                parentController.health == 0)
            {
                RemoveParentController();
            }
        }
    }

    public void SetParentController(Entity newController)
    {
        ignoreMovementControls = true;
        parentController = newController;
        this.Stats.DeactivatePack();
    }

    public void RemoveParentController()
    {
        ignoreMovementControls = false;
        parentController = null;
    }

    #region knocbacking

    private void HandleKnockback()
    {
        if (knockBackDirection != Vector2.zero)
        {
            vel = knockBackDirection;
        }
    }

    /// <summary>
    /// Ignored while bonkTimer runs. It shares that timer with damage and ManualBonk, so only one
    /// knockback applies per 0.5 s window.
    /// </summary>
    public void Knockback(Vector2 newKnockback)
    {
        if(!bonkTimer.expired() ){
                    return;
            }

        bonkTimer.reset();
        knockBackDirection = newKnockback;
    }

    #endregion

    Timer bonkTimer = new Timer(0.5);

    public void ManualBonk()
    {
        if (!bonkTimer.expired())
        {
            return;
        }

        SFX.ToggleEffect(PlayerEffect.DamageWarn, true);
        bonkTimer.reset();

        if (shield > 0)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("911107024"), pos);

        }
        else
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("911107007"), pos);
        }
    }

    /// <summary>
    /// Damage is dropped while loading, while bonkTimer runs, and while Downed unless it is
    /// self-inflicted. A hit from another entity pushes the player away from it at BONK_POWER: an
    /// attacker straight to the left gives vel (15,0). A downward push is flipped upward when
    /// standing. It also restarts bonkTimer, giving 0.5 s of immunity. Self-damage such as falls
    /// does not restart it.
    /// </summary>
    public override void receiveDamage(DamageType damageType, int amount, Entity from, DamageInfo info = DamageInfo.None, bool send = false)
    {
        if (LoadingUI.Loading)
            return;

        if (Death.Downed && (from != this))      
            return;

        if (!bonkTimer.expired())
        {            
            return;
        }

        if (amount > 0 && shield == maxShield)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("911107055"), pos);
        }

        #region bonk nearby enemies

        if (from != null)
        {
            if (from != this)
            {
                Vector2 direction = (pos - from.pos).normalized * BONK_POWER;
                vel = direction;

                if (standing && vel.y > 0)
                {
                    vel.y *= -1;
                }

                bonkTimer.reset();
            }
        }
        #endregion

        base.receiveDamage(damageType, amount, from, info, send);

        // The sound is chosen after the base applies the damage: a shielded, non-true hit gets one
        // sound, anything else gets the other.
        if (shield > 0 && damageType != DamageType.True)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("911107024"), pos);
        }
        else
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("911107007"), pos);
        }

        if (this == EGame.i.getLocalPlayer())
        {
            StatsUIAPI.SendHealthChange(health, maxHealth);
        }
    }

    /// <summary>
    /// A heal exactly equal to the HealthRegeneration attribute counts as passive regeneration and
    /// does not show the healing effect. With regeneration 3, a heal of 3 stays silent and a heal
    /// of 20 shows it for 2 s. The full-health sound plays only on the change from below max to
    /// max.
    /// </summary>
    public override void receiveHeal(int amount, Entity from)
    {
        if (amount != (int)Stats.attributes[PlayerAttribute.HealthRegeneration])
        {
            showHealingTimer.reset();
        }

        bool healthNotMax = false;
        if (health != maxHealth)
        {
            healthNotMax = true;
        }

        base.receiveHeal(amount, from);

        if (healthNotMax && health == maxHealth)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("911107036"), pos);
        }

        if (this == EGame.i.getLocalPlayer())
        {
            StatsUIAPI.SendHealthChange(health, maxHealth);
        }
    }

    /// <summary>
    /// The empty-energy sound plays only when this drain takes energy from above zero to zero.
    /// </summary>
    public override void drainEnergy(int amount, Entity from)
    {
        bool energyNotMin = false;
        if (energy > 0)
        {
            energyNotMin = true;
        }

        base.drainEnergy(amount, from);

        if (energyNotMin && energy == 0)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("911107045"), pos);
        }

        if (this == EGame.i.getLocalPlayer())
        {
            StatsUIAPI.SendEnergyChange(energy, maxEnergy);
        }
    }

    /// <summary>
    /// The full-energy sound plays only when this charge takes energy from below max to max.
    /// </summary>
    public override void chargeEnergy(int amount, Entity from)
    {
        bool energyNotFull = false;
        if (energy < maxEnergy)
        {
            energyNotFull = true;
        }

        base.chargeEnergy(amount, from);

        if (energyNotFull && energy == maxEnergy)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("911107053"), pos);
        }

        if (this == EGame.i.getLocalPlayer())
        {
            StatsUIAPI.SendEnergyChange(energy, maxEnergy);
        }
    }

    /// <summary>
    /// Picks the footstep or landing sound from the tile 3 below pos. Ice state is checked first,
    /// then whether the foreground terrain is at or above StructureDirt in the enum order. It
    /// returns null without a world.
    /// </summary>
    SoundData GetCurrentTileSound(bool landing)
    {
        if (EOSWorld == null)
        {
            return null;
        }

        SoundData sound;

        if (landing)
        {
            if (EOSWorld.GetState((int)pos.x, (int)pos.y + 3) == TileState.Ice)
            {
                sound = EGame.i.getDatabase().getTangible<SoundData>("911109634");
            }
            else
            {
                TerrainType terrain = EOSWorld.GetForeground((int)pos.x, (int)pos.y + 3);
                if (terrain >= TerrainType.StructureDirt)
                {
                    sound = EGame.i.getDatabase().getTangible<SoundData>("911110642");
                }
                else
                {
                    sound = EGame.i.getDatabase().getTangible<SoundData>("911108993");
                }
            }
        }
        else
        {
            if (EOSWorld.GetState((int)pos.x, (int)pos.y + 3) == TileState.Ice)
            {
                sound = EGame.i.getDatabase().getTangible<SoundData>("911109562");
            }
            else
            {
                TerrainType terrain = EOSWorld.GetForeground((int)pos.x, (int)pos.y + 3);
                if (terrain >= TerrainType.StructureDirt)
                {
                    sound = EGame.i.getDatabase().getTangible<SoundData>("911107278");
                }
                else
                {
                    sound = EGame.i.getDatabase().getTangible<SoundData>("911107302");
                }
            }
        }
        return sound;
    }

    /// <summary>
    /// The values are stored even when no light exists, so ChangeWorld can rebuild the torch light
    /// with them in the next world.
    /// </summary>
    public void SetTorchLight(float b, float r)
    {
        if (torchLight != null)
        {
            torchLight.brightness = b;
            torchLight.radius = r;
        }

        torchLightAmount = b;
        torchLightRadius = r;
    }

    /// <summary>
    /// Locks control and plays the teleport-out effect. The body is hidden after frame 5, and
    /// onComplete runs once the effect is removed, or at once if no effect could be created. The
    /// control lock is not released here.
    /// </summary>
    public void ChangeWorldSlowly(onCallback onComplete)
    {
        Control.Lock();
        AnimationEffect effect = SFX.AddTeleportOut();

        if (effect == null)
        {
            if (onComplete != null)
            {
                onComplete();
            }
        }
        else
        {
            effect.anim.onFrame += delegate(int index)
            {
                if (index > 5)
                {
                    visible = false;
                }
            };

            effect.onEffectRemoved += delegate()
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            };
        }
    }

    public override void ChangeWorld(World newWorld)
    {
        this.ChangeWorld(newWorld, true);
    }

    /// <summary>
    /// Lights belong to the old world's lighting and are removed, then recreated in the new world
    /// if it is an EdgeDynamicWorld. Container and tool are told before base.ChangeWorld. The first
    /// currentWorld check sees the old world and the second sees the new one, so the active tool is
    /// unequipped and re-equipped across the switch.
    /// </summary>
    public void ChangeWorld(World newWorld, bool doSlow)
    {
        if (EOSWorld != null)
        {
            if (torchLight != null)
            {  
                EOSWorld.nLighting.RemoveLightSource(torchLight);
            }

            if (attrLight != null)
            {
                EOSWorld.nLighting.RemoveLightSource(attrLight);
            }
        }

        EdgeDynamicWorld newEDC = newWorld as EdgeDynamicWorld;
        if (newEDC != null)
        {
            torchLight = newEDC.nLighting.CreatePointLight(pos, torchLightRadius, torchLightAmount);
            attrLight = newEDC.nLighting.CreatePointLight(pos, 5 + Stats.attributes[PlayerAttribute.Luminosity] / 75, Mathf.Clamp(Stats.attributes[PlayerAttribute.Luminosity] / 150, 0, 1));
        }

        Container.OnChangeWorld(currentWorld, newWorld);

        // The exposure safe range is 0.05 in the overworld and 1 in every other world.
        Exposurer.ExposureSafeRange = newWorld == EGame.i.getOverworld() ? 0.05f : 1;

        if (currentWorld is EdgeDynamicWorld && Container.getActiveTool() != null)
        {
            Container.getActiveTool().OnUnequip();
        }

        base.ChangeWorld(newWorld);

        // World 1 gets no teleport-in handling. Elsewhere the slow path hides the player, shows it
        // again after frame 10, and unlocks control and sends the quest event once the effect
        // ends. Without an effect, or with doSlow false, nothing is hidden, and only the fast path
        // unlocks and sends the event at once.
        if (currentWorld.worldID != 1)
        {
            if (doSlow)
            {
                AnimationEffect effect = SFX.AddTeleportIn();
                if (effect != null)
                {
                    Control.Lock();

                    visible = false;

                    effect.anim.onFrame += delegate(int index)
                    {
                        if (index > 10)
                        {
                            visible = true;
                        }
                    };

                    effect.onEffectRemoved += delegate()
                    {
                        Control.Unlock();


                        if (!gc.net.IsClient)
                        {
                            this.Stats.quests.SendGameEvent(QuestGameEvent.ChangedWorld, newWorld);
                        }
                    };
                }
            }
            else
            {
                Control.Unlock();
                visible = true;

                if (!gc.net.IsClient)
                {
                    this.Stats.quests.SendGameEvent(QuestGameEvent.ChangedWorld, newWorld);
                }
            }
        }

        if (currentWorld is EdgeDynamicWorld && Container.getActiveTool() != null)
        {
            Container.getActiveTool().OnEquip();
        }
    }

    /// <summary>
    /// Only the local player is handled. With a bound pod that still has rods, the player respawns,
    /// through a network request on a client or directly otherwise. Without one, it leaves any
    /// vehicle seat and enters the death flow. For any other player this override does nothing.
    /// </summary>
    public override void kill()
    {
        // if its the local player, and can respawn, kill and respawn
        if (EGame.i.getLocalPlayer() == this)
        {
            Cryopod pod = EGame.i.GetPod(boundPod);
            if (pod != null && pod.Rods > 0)
            {
                SteamAPI.CSteamAchievements_ProgressStat("ACH_REJOINWORLD");
                if (gc.net.IsClient)
                {
                    Network.SendRespawn(true, false);
                }
                else
                {
                    Death.Respawn(true, false);
                }
            }
            else
            {
                if (this.mounted != null)
                {
                    this.mounted.Unmount();
                }

                if (passengerIn != null)
                {
                    passengerIn.RemovePassenger(this);
                }

                Death.OnKilled();
            }
        }
    }

    /// <summary>
    /// Players never collide with other players.
    /// </summary>
    public override bool collideTest(Entity other)
    {
        return !(other.entityTypeID == EntityType.Player);
    }

    /// <summary>
    /// A station counts as available if one of the four kit slots carries a matching stationGUID in
    /// its custom data, or if the player stands on a powered placeable with that guid.
    /// </summary>
    public bool checkStationValid(String stationGUID)
    {
        String guid = String.Empty;

        for (int i = 0; i < 4; i++)
        {
            if (!Container.GetKit(i).isEmpty() && Container.GetKit(i).getTangibleData().customData.getString("stationGUID", out guid, String.Empty) && guid == stationGUID)
            {
                return true;
            }
        }

        for (int i = 0; i < occupyingPlaceables.Count; i++)
        {
            if (occupyingPlaceables[i].data.guid == stationGUID && occupyingPlaceables[i].IsPowered())
            {
                return true;
            }
        }

        return false;
    }

    #region ?

    public void BindCryopod(Cryopod cryopod)
    {
    }
    #endregion

    /// <summary>
    /// Makes the helmet visible or not on the player sprite.
    /// </summary>
    public void SetHelmetVisible(bool visible)
    {
        SFX.DoArmorEffect(GearSlot.Helmet);
        showHelmet = visible;
    }

    /// <summary>
    /// A successful insert of a non-empty item with zero charges sets its charges to 1 when
    /// UIManager.v exists.
    /// </summary>
    public bool insertItem(Item item, bool doMerge = true)
    {
        bool insert = Container.getInventory().insertItem(this, Container.ammoCache, item, doMerge);

        if (insert && UIManager.v != null && !item.isEmpty() && item.Charges == 0)
        {
            item.Charges = 1;
        }

        return insert;
    }

    public void OnPreSave(AvatarSave save)
    {
        // nothing any more
    }
}
