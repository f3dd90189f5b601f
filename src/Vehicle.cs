/*
 * Runs a vehicle entity that one player drives as pilot while others ride in numbered passenger
 * slots. The pilot's input is read each frame into movement flags, and update then places the
 * riders on the vehicle, synchronises state over the network, drains energy and refuels from the
 * vehicle's sack, and applies decay damage when nobody is around. Mount and passenger changes are
 * broadcast by the server as VehicleEventType messages, which receivers replay through
 * OnReceiveMessage. Clients ask for swaps by sending messages of their own. Riders named in
 * packets before they exist locally are kept as network IDs and resolved later in update.
 * Animations cross the network as indexes into animationsByIndex, which LoadSettings builds, so
 * LoadSettings must run before any indexed SetAnimation.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using UnityEngine;

public class Vehicle : ScriptedEntity
{
    // Vehicle does not use the default updateControls
    // Instead, we have a UpdateControls that the mounted Player calls once a frame.
    public Boolean foregroundMode = true;
    /// <summary>
    /// When true, update mirrors the current animation from moveLeft/moveRight. If neither flag is
    /// set, the facing is left as it was.
    /// </summary>
    public Boolean directionFlip = true;
    public PlayerEntity mountedPlayer;
    /// <summary>
    /// Indexed by passenger slot; a null entry is a free seat. LoadSettings resizes the array to
    /// the number of passengerSlots in the vehicle data.
    /// </summary>
    PlayerEntity[] passengers = new PlayerEntity[0];
    /// <summary>
    /// UpdateControls writes these input flags for the pilot, and Unmount clears them so the
    /// vehicle does not keep moving on stale input.
    /// </summary>
    public bool moveLeft = false;
    public bool moveRight = false;
    public bool moveUp = false;
    public bool moveDown = false;
    public bool jumpAction = false;
    /// <summary>
    /// Is true only on the frame the jump key goes down, while jumpAction stays true for as long as
    /// the key is held.
    /// </summary>
    public bool jumpPressed = false;
    public bool fire = false;

    /// <summary>
    /// Holds the pilot's network ID from an Add packet when that player could not be found yet; 0
    /// means nothing is pending.
    /// </summary>
    ushort mountedPlayerUUID = 0;
    /// <summary>
    /// Runs parallel to passengers: a non-zero entry is a rider ID that update still has to resolve
    /// into its slot.
    /// </summary>
    ushort[] passengerUUIDs = new ushort[0];
    
    public AnimationEffect backgroundLayer;
    public Vector2 vehicleAccel = Vector2.zero;
    public Vector2 vehicleFriction = Vector2.zero;
    public Vector2 vehicleMaxVel = Vector2.zero;
    
    public string fuelGUID = string.Empty;
    public float jumpAccel;
    public float jetPackAccel;
    public int maxJetPackCharges;
    public int jetPackCharges;
    public float fuelEfficiency;

    public int runningFuelCost;
    public int jetPackFuelCost;

    /// <summary>
    /// Each of these replaces offset.x for one facing direction. A value of 0 keeps the offset that
    /// LoadSettings computed from the size.
    /// </summary>
    public float rightXOffset;
    public float leftXOffset;
    
    /// <summary>
    /// Holds the energy demand for the current frame. ConsumeEnergy keeps the peak value seen over
    /// each one-second window in highestEnergyDrain.
    /// </summary>
    public int currentEnergyDrain;
    int highestEnergyDrain = 0;
    
    Timer energyDrainTimer = new Timer(1.0);
    public bool isMechanical = false;
    /// <summary>
    /// Decides in draw whether the pilot is drawn after base.draw, in front of the vehicle, or
    /// before it, behind.
    /// </summary>
    public bool isPlayerInFront;

	/// <summary>
	/// Sets the frequency of the pilot's vertical bob in update. The amplitude is fixed at 0.05,
	/// and 0 switches the bob off.
	/// </summary>
	public float mountedPlayerBounce;

	AnimationEffect jetPackFuelBar;
	/// <summary>
	/// Records whether jetPackFuelBar has been added to the current world's sprite effects.
	/// DisableJetPackFueLBar clears it so that update adds the bar again.
	/// </summary>
	bool jetPackFuelBarActive = false;
	AnimationEffect lockFX;
	AnimationEffect receivedHealing;
	
	/// <summary>
	/// Used as the red channel of the draw tint, so 255 leaves the sprite untinted. It is sent in
	/// every Update packet.
	/// </summary>
	public byte hueColor = 255;

    /// <summary>
    /// While this two-second timer runs, clients show the healing effect over the vehicle;
    /// receiveHeal and the ReceivedHeal message restart it.
    /// </summary>
    Timer healingTimer = new Timer(2.0);

    

    public Vehicle(World world, float x, float y, EntitySettings settings)
        : base(world, x, y, settings)
    {
        // World scope and the player faction place every vehicle on the players' side and make it
        // visible across the whole world.
        info.networkScope = NetworkScope.World;
        factionID = (int)Faction.Player;
        entityTypeID = 7;
        // Only worlds of type EdgeDynamicWorld keep a vehicle manager, so vehicles in other worlds
        // are not registered anywhere.
        if (world is EdgeDynamicWorld)
            (world as EdgeDynamicWorld).vehicleManager.AddVehicle(this);

        vehicleSack = new Sack(32);
        
        
		// The bar has 13 frames, 0 through 12, and is paused, so update selects the frame by hand
		// from the remaining jetpack charges.
		jetPackFuelBar = new AnimationEffect(0f, 0f,"stock-particles-2", 64, 12, 0.11f, Animation.ToFrom(0, 12), true);
		jetPackFuelBar.Pause = true;
		jetPackFuelBar.visible = false;
		jetPackFuelBar.transformFlip = false;
		jetPackFuelBar.depth = EffectDepth.NoLight;
		
		healingTimer.forceDone(); // So no visual is started.
        decayTimer.randomize(); // Randomize the timer so not all vehicles decay at the same time :]
    }

    public override byte SubjectTypeID
    {
        get
        {
            return (byte)NetSubjects.Vehicle;
        }
    }

    public Sack vehicleSack;

    
    PlayerEntity opener;

    public PlayerEntity Opener
    {
        get
        {
            return opener;
        }
        set
        {
            opener = value;
        }
    }
    
    ushort openerNetID = 0;

    /// <summary>
    /// Works as a toggle depending on where the activator already sits. A passenger takes the pilot
    /// seat if it is empty, or otherwise leaves the vehicle. The pilot dismounts. Anyone else
    /// becomes a passenger when a pilot is present, and the pilot when not.
    /// </summary>
    public override void Activate(PlayerEntity activator)
    {
        if (vehicleSack != null)
            vehicleSack.SetVisibleSlots(((VehicleData)data).vehicleSlots);
        if (script != null) script.OnActivated(activator);

        // Check if activator is already in the vehicle
        if (GetPassengerSlot(activator) != -1)
        {
            if (mountedPlayer == null)
            {
                RemovePassenger(activator);
                Mount(activator);
            }
            else
            {
                RemovePassenger(activator);
            }
            return;
        }

        // Check if activator is mounted on the vehicle
        if (mountedPlayer == activator)
        {
            Unmount();
            return;
        }

        // Check if there is a mountedPlayer
        if (mountedPlayer != null)
        {
            AddPassenger(activator);
            return;
        }

        // Else mount the activator
        Mount(activator);
    }



    public void OnLoaded()
    {
        // Slots beyond vehicleSlots are hidden, so the sack shows only the capacity this vehicle
        // type defines.
        vehicleSack.SetVisibleSlots(((VehicleData)data).vehicleSlots);

        // Vehicles marked doNotSave are destroyed as soon as they are loaded, which runs kill and
        // drops their sack contents.
        if (((VehicleData)data).doNotSave)
            kill();

    }

    public void Mount(PlayerEntity mounter)
    {
        // A player can hold only one seat, so anyone already piloting or riding as a passenger is
        // refused.
        if (mounter.mounted != null || mounter.passengerIn != null) return;
        mounter.Mount(this);
        // This assignment must come before SetAnimation, because SetAnimation(string) acts only
        // when mountedPlayer is the local player.
        mountedPlayer = mounter;
        mounter.pos = pos;
        mounter.info.position = pos;
        mounter.vel = Vector2.zero;
        SetAnimation("vehicle-unmounted");
        
        if (gc.net.IsServer)
        {
            // The pilot's observer is stored in observerIgnoreUpdates, and Unmount sets it back to
            // null.
            info.observerIgnoreUpdates = mounter.playerLink.info.targetObserver;
            NetOutgoingMessage mount = gc.net.CreateMessage((int)NetMessageType.ReceiveData);
            mount.Write((byte)VehicleEventType.Mount);
            mount.Write(mounter.info.uniqueID);
            // Clients receive this as VehicleEventType.Mount and call Mount with the player found
            // from the ID.
            SendMessage(mount, true);
        }
    }

    public void Unmount()
    {
        if (mountedPlayer != null) mountedPlayer.Unmount();
        moveLeft = false;
        moveRight = false;
        moveUp = false;
        moveDown = false;
        jumpAction = false;
        jumpPressed = false;
        fire = false;
        foregroundMode = true;
        // Both this check and SetAnimation run while mountedPlayer still refers to the departing
        // pilot. Setting it to null first would skip hiding the bar and changing the animation.
        if (this.mountedPlayer == EGame.i.getLocalPlayer())
        {
            jetPackFuelBar.visible = false;
        }
        // Uses "vehicle-mounted" when the sheet has it and falls back to "vehicle-unmounted"
        // otherwise, as LoadSettings does when it picks the default animation.
        if (anims.ContainsKey("vehicle-mounted"))
            SetAnimation("vehicle-mounted");
        else SetAnimation("vehicle-unmounted");
        mountedPlayer = null;

        
        if (gc.net.IsServer)
        {
            info.observerIgnoreUpdates = null;
            NetOutgoingMessage unmount = gc.net.CreateMessage((int)NetMessageType.ReceiveData);
            unmount.Write((byte)VehicleEventType.Unmount);
            SendMessage(unmount, true);
        }
    }

    public override void LoadSettings(EntitySettings settings)
    {
        ScriptedEntitySettings scriptSettings = (ScriptedEntitySettings)settings;
        VehicleData vehicleData = (VehicleData)scriptSettings.data;


        
        // Frames are cut from the sheet at pixelPerFrame, and every sprite path is resolved under
        // Sprites/Vehicles/.
        animSheet = new AnimationSheet("Sprites/Vehicles/" + vehicleData.sprite, (int)vehicleData.pixelPerFrame.x, (int)vehicleData.pixelPerFrame.y, "vehicle");

        // Create animations
        if (vehicleData.animations != null)
        {
            foreach (AnimationData aData in vehicleData.animations.Values)
            {
                aData.path = animSheet.path;
                Animation animation = new Animation(aData);
                // When two animations share a name, the first one kept wins and the duplicate is
                // only logged, so the other dictionaries stay keyed one-to-one by name.
                if (anims.ContainsKey(aData.info.name))
                    Debug.LogError("Unable to add " + aData.info.name + " because an animation already exists with this name. (" + vehicleData.guid + ")");
                else
                {
                    anims.Add(aData.info.name, animation);
                    
                    // Every foreground animation gets a background twin with the same name, fps,
                    // frames and loop setting, cut from backgroundSprite.
                    if (vehicleData.backgroundSprite != string.Empty)
                    {
                        Animation backgroundAnimation = new Animation(new AnimationSheet("Sprites/Vehicles/" + vehicleData.backgroundSprite, (int)vehicleData.pixelPerFrame.x, (int)vehicleData.pixelPerFrame.y, "vehicle"), aData.info.fps, aData.info.frames, aData.info.loop);
                        backgroundAnims.Add(aData.info.name, backgroundAnimation);  
                    }
                    
                    

                }
            }
            if (currentAnim == null)
            {
                if (anims.ContainsKey("vehicle-mounted"))
                    currentAnim = anims["vehicle-mounted"];
                else currentAnim = anims["vehicle-unmounted"];
            }
            if (currentBackgroundAnim == null && backgroundAnims.Count > 0)
            {
                // This lookup requires a background animation named "vehicle-unmounted" whenever
                // any background animations exist.
                currentBackgroundAnim = backgroundAnims["vehicle-unmounted"];
            }
        }
        
        base.LoadSettings(settings);

        // Converts pixels to world units at 32 pixels per unit. For a 96×64 frame the size is (3,
        // 2) and the offset is (-1.5, -1), so pos - offset is the sprite's centre.
        size = new Vector2(vehicleData.pixelPerFrame.x / 32f, vehicleData.pixelPerFrame.y / 32f);
        offset = -(size / 2);
        mask = CollisionType.A;
        // The vehicle never collides itself, but it still checks against both collision types
        // through the mask settings.
        collides = Collides.Never;
        checkAgaints = CollisionType.Both;
        nearEntityRange = 30f;

        // Vehicle Specific Settings
        vehicleAccel = vehicleData.vehicleAccel;
        vehicleFriction = vehicleData.vehicleFriction;
        vehicleMaxVel = vehicleData.vehicleMaxVel;
        jumpAccel = vehicleData.jumpAccel;
        jetPackAccel = vehicleData.jetPackAccel;
        maxJetPackCharges = vehicleData.maxJetPackCharges;
        
        maxHealth = vehicleData.maxHealth;
        maxEnergy = vehicleData.maxEnergy;
        // Health and energy start full every time settings load. Packets received afterwards
        // overwrite them with the sender's values.
        health = maxHealth;
        energy = maxEnergy;

        fuelGUID = vehicleData.fuelGUID;
        runningFuelCost = vehicleData.runningFuelCost;
        jetPackFuelCost = vehicleData.jetPackFuelCost;
        
        // A non-zero size in the vehicle data overrides the frame-derived size. The offset already
        // computed from the frame size is not recomputed.
        if(vehicleData.size!= Vector2.zero)
            size = vehicleData.size;
        gravityFactor = vehicleData.gravityFactor;
        leftXOffset = vehicleData.leftXOffset;
        rightXOffset = vehicleData.rightXOffset;
        if (currentAnim != null)
        {
            
            // Applies the facing-specific x offset for the starting animation. update repeats this
            // while a local player is aboard.
            if (currentAnim.flipX)
            {
                if(leftXOffset != 0)
                offset.x = leftXOffset;
            }
            else
            {
                if(rightXOffset != 0)
                offset.x = rightXOffset;
            }
        }
        
        // Indexes into this list are what CreatePacket sends and SetAnimation(int) reads, so
        // sender and receiver must build it the same way.
        animationsByIndex = new List<Animation>(anims.Values);
        // Resizing both passenger arrays drops any riders or pending IDs they held, so this must
        // happen before any passenger is seated.
        passengers = new PlayerEntity[((VehicleData)data).passengerSlots.Length];
        passengerUUIDs = new ushort[((VehicleData)data).passengerSlots.Length];
        if (vehicleSack != null)
            vehicleSack.SetVisibleSlots(((VehicleData)data).vehicleSlots);
        Debug.Log("POSITION:" + pos);
    }

    public void UpdateControls()
    {
        // Every flag is cleared and foregroundMode goes back to true whenever there is no pilot,
        // the pilot is dead, or the vehicle has no energy left.
        if (mountedPlayer == null || mountedPlayer._killed || energy == 0)
        {
            moveLeft = false;
            moveRight = false;
            moveUp = false;
            moveDown = false;
            jumpAction = false;
            jumpPressed = false;
            fire = false;
            foregroundMode = true;
            return;
        }
        // While a text field has focus, no key state is read and the flags keep the values from
        // the last frame they were read.
        if (!UIManager.IsTextFieldFocused())
        {
            moveLeft = EGame.i.keyMapper.IsHeld(KeyActions.MOVE_LEFT);
            moveRight = EGame.i.keyMapper.IsHeld(KeyActions.MOVE_RIGHT);
            moveUp = EGame.i.keyMapper.IsHeld(KeyActions.MOVE_UP);
            moveDown = EGame.i.keyMapper.IsHeld(KeyActions.MOVE_DOWN);
            jumpAction = EGame.i.keyMapper.IsHeld(KeyActions.JUMP_JETPACK);
            jumpPressed = EGame.i.keyMapper.IsPressed(KeyActions.JUMP_JETPACK);
            // Fire is true while the left mouse button is held, or on the frame the main trigger
            // key is pressed.
            fire = Input.GetMouseButton((int)MouseButton.Left) || EGame.i.keyMapper.IsPressed(KeyActions.MAIN_TRIGGER);
            if (EGame.i.keyMapper.IsPressed("vehicle_swap"))
            {
                foregroundMode = !foregroundMode;
            }
        }
    }

    Dictionary<string, Animation> backgroundAnims = new Dictionary<string, Animation>();
    Animation currentBackgroundAnim = null;

    // Server Side
    Timer decayTimer = new Timer(10.0);

    public float fallingDamageModifier = 1f;

    public float previousYVel = 0f;

    /// <summary>
    /// A reusable buffer filled by GetPlaceableByTangibleType. The first null entry marks the end
    /// of the results.
    /// </summary>
    Placeable[] nearbyRepairBays = new Placeable[25];

    /// <summary>
    /// Stays null until CheckLights creates one beam light for each entry in vehicleLights.
    /// </summary>
    DynamicBeamLight[] lights = null;

    public override void update()
    {
        base.update();
        if (currentBackgroundAnim != null)
            currentBackgroundAnim.update();
        if (backgroundLayer != null)
            backgroundLayer.update();

        VehicleData vehicleData = ((VehicleData)data);



        
        if (gc.net.IsServer)
        {
            // Resolves the opener from the network ID received in an Update packet, then clears
            // the ID so the lookup runs only once.
            if (openerNetID != 0)
            {
                opener = (PlayerEntity)ENet.i.GetNetworkSubject(openerNetID);
                openerNetID = 0;
            }
            // Tries again every frame until the pilot's entity exists locally. The pending ID is
            // cleared only once Mount has been called.
            if (mountedPlayerUUID != 0 && mountedPlayer == null)
            {
                PlayerEntity ent = (PlayerEntity)ENet.i.GetNetworkSubject(mountedPlayerUUID);
                if (ent != null)
                {
                    Mount(ent);
                    mountedPlayerUUID = 0;
                }

            }
            for (int i = 0; i < passengerUUIDs.Length; i++)
            {
                if (passengerUUIDs[i] != 0)
                {
                    
                    PlayerEntity player = (PlayerEntity)ENet.i.GetNetworkSubject(passengerUUIDs[i]);
                    if (player != null)
                    {
                        // A player already in the right slot is not seated again, but the pending
                        // ID is cleared either way.
                        if (passengers[i] != player)
                        {
                            AddPassenger(player, i);
                        }
                        passengerUUIDs[i] = 0;
                    }
                }
            }
        }

        // Check if we need to switch directions
        if (directionFlip)
        {
            if (moveLeft)
            {
                currentAnim.flipX = true;
            }
            else if (moveRight)
            {
                currentAnim.flipX = false;
            }
        }
        
            

            
        
        
        // Update Mounted Player Position
        if (mountedPlayer != null)
        {
            mountedPlayer.flip = currentAnim.flipX;
            Vector2 offset2 = vehicleData.pilotOffset;
            // Mirrors the seat around the sprite. A pilotOffset.x of 0.5 becomes -(0.5 + 1.17) =
            // -1.67 when the vehicle faces left.
            if (mountedPlayer.flip)
                offset2.x = -(offset2.x + 1.17f);

			if(mountedPlayerBounce > 0f){
				// Adds cos(time × mountedPlayerBounce) × 0.05 to the pilot's height, so the pilot
				// bobs by ±0.05 units.
				offset2.y += Mathf.Cos((float)gc.system.Time * mountedPlayerBounce)*0.05f;
			}
            // With the default offset of -size/2, pos - offset is the vehicle's centre. For size
            // (3, 2) the seat sits at pos + (1.5, 1) + offset2.
            mountedPlayer.pos = pos - offset + offset2;
            mountedPlayer.info.position = mountedPlayer.pos;
            if (mountedPlayer._killed)
            {
                // A dead pilot is still positioned on this frame and unmounted afterwards, which
                // also clears the inputs and sends Unmount on the server.
                Unmount();
            }
        }
        // Update Passengers
        for (int i = 0; i < passengers.Length; i++)
        {
            PlayerEntity player = passengers[i];
            if (player == null) continue;
            if (currentAnim != null)
                player.flip = currentAnim.flipX;

            Vector2 offset2 = vehicleData.passengerSlots[i].offset;
            if (player.flip)
                offset2.x = -(offset2.x + 1.17f);

            player.pos = pos - offset + offset2;
            player.info.position = player.pos;
            if (player._killed)
            {
                // The slot is cleared here directly rather than through RemovePassenger, so no
                // UnmountPassenger message is sent.
                passengers[i] = null;
                player.UnmountPassenger(this);
            }
        }
        
        // A client sends subject updates only while it is the pilot, carrying its inputs and
        // animation. The server sends them every frame.
        if (gc.net.IsClient && mountedPlayer == EGame.i.getLocalPlayer())
        {
            info.SendSubjectUpdated(this);
        }
        else if (gc.net.IsServer)
        {
            info.SendSubjectUpdated(this);
        }

		// These checks run every frame. ConsumeEnergy and CheckDecay return at once on clients.
		ConsumeEnergy();
        CheckVehicleChest();
        CheckDecay();
        CheckLights();

        // Checks for the clients side
        if (!gc.net.IsServer)
        {
            
			// Check if we should update the jetpack fuel bar.
			if (!jetPackFuelBarActive && EOSWorld != null) {
				EOSWorld.spriteEffects.addEffect(EffectDepth.NoLight, jetPackFuelBar);
				jetPackFuelBarActive = true;
			}
			// The bar shows only while some but not all charges are left, and only to the local
			// pilot. For example, 3 of 4 charges gives percent 0.25 and frame 3, and 1 of 4 gives
			// frame 9.
			if (jetPackCharges < maxJetPackCharges && jetPackCharges>0) {
				
				if (EGame.i.getLocalPlayer () == mountedPlayer) {
					this.jetPackFuelBar.pos.x = this.pos.x + this.size.x/2;
					this.jetPackFuelBar.pos.y = this.pos.y + this.size.y + 0.2f;
					this.jetPackFuelBar.visible = (mountedPlayer == EGame.i.getLocalPlayer ());
					float percent = 1 - ((float)jetPackCharges / (float)maxJetPackCharges);
					this.jetPackFuelBar.setFrame (Mathf.FloorToInt(12 * percent));
				} else {
					this.jetPackFuelBar.visible = false;
				}
			} else {
				this.jetPackFuelBar.visible = false;
			}
			// The healing effect is created on first use and is visible only while healingTimer
			// runs. Its position is updated even while it is hidden.
			if (healingTimer.expired ()) {
				if(receivedHealing != null ){
					receivedHealing.visible = false;
					receivedHealing.pos = pos + this.size/2;
				}
			} else {
				if (EOSWorld != null && receivedHealing == null) {
					receivedHealing = new AnimationEffect(size.x / (gc.system.scale*2), size.y / (gc.system.scale*2), "healingEffect", 128, 128, 0.11f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
					receivedHealing.visible = false;
					EOSWorld.spriteEffects.addEffect(EffectDepth.NoLight, receivedHealing);
				}
				if(receivedHealing != null){
					receivedHealing.pos = pos + this.size/2;
					receivedHealing.visible = true;
				}
			}
            if (EGame.i.getLocalPlayer() != null)
            {
                // Each facing's x offset is applied only on the machines of riders who are the
                // local player. Elsewhere the offset from LoadSettings stays as it was.
                if (mountedPlayer == EGame.i.getLocalPlayer() || GetPassengerSlot(EGame.i.getLocalPlayer()) != -1)
                {
                    
                    if (currentAnim.flipX)
                    {
                        if (leftXOffset != 0)
                            offset.x = leftXOffset;
                    }
                    else
                    {
                        if (rightXOffset != 0)
                            offset.x = rightXOffset;
                    }
                    
                }
            }
            
            // Everyone except the opener sees a lock icon over the vehicle while its sack is open.
            // Setting done removes the effect, and the reference is dropped so a new icon is made
            // next time.
            if (Opener != null && Opener != EGame.i.getLocalPlayer())
            {
                if (lockFX == null)
                {
                    lockFX = new AnimationEffect(0f, 0f, "animations_placeables/chest_lock", 32, 32, .11f, new int[] {0,1,2,3}, true);
                    EOSWorld.spriteEffects.addEffect(EffectDepth.NoLight, lockFX);
                }
                lockFX.pos = pos + this.size/2;
            } else
            {
                if (lockFX != null)
                {
                    lockFX.done = true;
                    lockFX = null;
                }
            }
        }
    }

    public override void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        // The write order here must match the read order in ReceivePacket exactly. An animation
        // index of 255 means none, and a player ID of 0 means an empty seat or no pilot.
        base.CreatePacket(eventType, evt);
        switch (eventType)
        {
            case SubjectEvent.Add:
                evt.message.Write(info.worldID);
                evt.message.Write(data.uniqueID);
                evt.message.Write(health);
                evt.message.Write(energy);
                if (currentAnim != null)
                {
                    // The flip flag is a single bit, so WritePadBits realigns the message to a
                    // byte before the animation index is written.
                    evt.message.Write(currentAnim.flipX);
                    evt.message.WritePadBits();
                    evt.message.Write((byte)currentAnimationIndex);
                }
                else
                {
                    evt.message.Write(false);
                    evt.message.WritePadBits();
                    evt.message.Write((byte)255);
                }
                if (mountedPlayer != null)
                {
                    evt.message.Write(mountedPlayer.info.uniqueID);
                }
                else
                {
                    evt.message.Write((ushort)0);
                }
                // The slot count is written first, then one ID for each slot with 0 for an empty
                // seat, so the receiver keeps the slot positions.
                evt.message.Write(passengers.Length);
                for (int i = 0; i < passengers.Length; i++)
                {
                    if (passengers[i] == null)
                    {
                        evt.message.Write((ushort)0);
                    }
                    else
                    {
                        evt.message.Write(passengers[i].info.uniqueID);
                    }
                }
                break;
            case SubjectEvent.Update:
                evt.message.Write(hueColor);
                evt.message.Write(jetPackCharges);
                evt.message.Write(currentEnergyDrain);
                evt.message.Write(fire);
                evt.message.Write(jumpAction);

                if (currentAnim != null)
                {
                    evt.message.Write(currentAnim.flipX);
                    evt.message.Write(foregroundMode);
                    evt.message.WritePadBits();
                    evt.message.Write((byte)currentAnimationIndex);
                }
                else
                {
                    evt.message.Write(false);
                    // Without an animation, foregroundMode is sent as true, its reset value,
                    // instead of the field.
                    evt.message.Write(true);
                    evt.message.WritePadBits();
                    evt.message.Write((byte)255);
                }

                if (opener != null)
                    evt.message.Write(opener.info.uniqueID);
                else
                    evt.message.Write((ushort)0);
                break;
        }
    }

    public override void kill()
    { 

        // Riders are released first so that no player stays attached to a vehicle being removed.
        if (mountedPlayer != null) Unmount();
        for (int i = 0; i < passengers.Length; i++)
        {
            PlayerEntity passenger = passengers[i];
            if (passenger != null)
            {
                RemovePassenger(passenger);
            }
        }
        

        // On the server or offline, each non-empty slot becomes a world item at the vehicle's
        // position. A client asks the network to drop a copy through the local player instead.
        // Either way the slot is then emptied.
        for (int i = 0; i < ((VehicleData)data).vehicleSlots; i++)
        {
            if (!vehicleSack[i].isEmpty())
            {
                if (!gc.net.IsClient)
                    WorldItem.CreateWorldItem(pos.x, pos.y, EGame.i.currentWorld, vehicleSack[i].Copy());
                else
                    EGame.i.getLocalPlayer().Network.DropItem(pos.x, pos.y, vehicleSack[i].Copy());
                    
                vehicleSack[i].Empty(true);
            }
        }
        if (gc.net.IsServer)
            ENet.i.UnregisterSubject(this);

		// The fuel bar and the sack lock are released before base.kill, and every beam light is
		// removed from the world's lighting.
		DisableJetPackFueLBar();

        Close();

        if (lights != null && lights.Length > 0)
        {
            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i] != null)
                {
                    lights[i].Remove();
                }
            }
        }
        base.kill();
    }

    



    public override void draw()
    {
        // When flipped, the background layer is shifted right by the sheet width divided by
        // gc.system.scale, so the mirrored image lines up with the vehicle.
        if (currentAnim != null && backgroundLayer != null)
        {
            Vector2 offset2 = Vector2.zero;
            if (currentAnim.flipX)
            {
                offset2.x = backgroundLayer.anim.sheet.width / gc.system.scale;
                
            }
            
            backgroundLayer.draw(pos + offset2, currentAnim.flipX);
            
        }
        

        // Drawing goes back to front: the background layer, the background animation, the pilot if
        // behind, the passengers, the vehicle itself, then the pilot if in front.
        color = new Color32(hueColor, 255, 255, 255);
        if (currentBackgroundAnim != null)
        {
            currentBackgroundAnim.flipX = currentAnim.flipX;
            currentBackgroundAnim.angle = rotation;
            currentBackgroundAnim.draw(pos.x-offset.x, pos.y-offset.y, color);
        }
        
        VehicleData vehicleData = ((VehicleData)data);
        if (mountedPlayer != null && !isPlayerInFront)
        {
            
            // Riders are drawn here with their seat's animation, so their pose comes from the
            // vehicle data rather than their own state.
            mountedPlayer.setAnimation(vehicleData.pilotAnimation);
            mountedPlayer.DrawBody();
            
        }
        for (int i = 0; i < passengers.Length; i++)
        {
            PlayerEntity player = passengers[i];
            if (player == null) continue;
            player.setAnimation(vehicleData.passengerSlots[i].animation);
            player.DrawBody();
        }
        base.draw();
        if (mountedPlayer != null&&isPlayerInFront)
        {
            
            mountedPlayer.setAnimation(vehicleData.pilotAnimation);
            mountedPlayer.DrawBody();
            
        }
    }

    

    public override void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        bool flip = false;
        byte animationIndex = 0;
        PlayerEntity ent = null;
        ushort uuid = 0;
        int passengerLength = 0;
        base.ReceivePacket(eventType, evt);
        switch (eventType)
        {
            case SubjectEvent.Add:
                // Settings and scripts are loaded only when the data ID matches a database entry.
                // The remaining fields are read either way, which keeps the stream aligned.
                currentWorld = EGame.i.getWorldByID(evt.message.ReadUInt16());
                VehicleData vehicleData = EGame.i.getDatabase().getTangible<VehicleData>(evt.message.ReadUInt32());
                if (vehicleData != null)
                {
                    LoadSettings(new ScriptedEntitySettings()
                    {
                        data = vehicleData,
                        script = EGame.i.getVehicleFactory().CreateScriptBehaviour(vehicleData.behaviour)
                    });
                    currentWorld.deferredAdd(this);
                    
                }
                health = evt.message.ReadInt32();
                energy = evt.message.ReadInt32();
                flip = evt.message.ReadBoolean();
                evt.message.ReadPadBits();
                animationIndex = evt.message.ReadByte();
                if (animationIndex != 255)
                {
                    SetAnimation(animationIndex);
                    if (currentAnim != null)
                    {
                        currentAnim.flipX = flip;
                    }
                }
                uuid = evt.message.ReadUInt16();
                if (uuid != 0)
                {
                    // A pilot found here is assigned directly without Mount, so it does not
                    // trigger Mount's repositioning or messages. An unknown pilot is stored in
                    // mountedPlayerUUID.
                    ent = (PlayerEntity)ENet.i.GetNetworkSubject(uuid);
                    if (ent != null)
                    {
                        mountedPlayer = ent;
                    }
                    else
                    {
                        mountedPlayerUUID = uuid;
                    }
                }
                passengerLength = evt.message.ReadInt32();
                for (int i = 0; i < passengerLength; i++)
                {
                    // Passenger IDs are only stored here and are seated later, once update can
                    // resolve them.
                    passengerUUIDs[i] = evt.message.ReadUInt16();
                }
                break;
            case SubjectEvent.Update:
                hueColor = evt.message.ReadByte();
                jetPackCharges = evt.message.ReadInt32();
                currentEnergyDrain = evt.message.ReadInt32();
                fire = evt.message.ReadBoolean();
                jumpAction = evt.message.ReadBoolean();
                flip = evt.message.ReadBoolean();
                foregroundMode = evt.message.ReadBoolean();
                evt.message.ReadPadBits();
                animationIndex = evt.message.ReadByte();
                if (animationIndex != 255)
                {
                    // SetAnimation(int) does not copy facing, so the received flip is applied to
                    // the new animation afterwards.
                    SetAnimation(animationIndex);
                    if(currentAnim != null)
                    {
                        currentAnim.flipX = flip;
                    }
                }
                // The opener is kept as a network ID, and update's server block turns it into
                // opener.
                openerNetID = evt.message.ReadUInt16();
                break;
            case SubjectEvent.Remove:
                DisableJetPackFueLBar();
                currentWorld.deferredRemove(this);
                
                break;
        }
    }

    public override void OnReceiveMessage(NetIncomingMessage msg)
    {
        base.OnReceiveMessage(msg);
        PlayerEntity mounter = null;
        ushort uuid = 0;
        // The first byte selects the event and the fields after it follow it. Any ID that does not
        // resolve to a subject is ignored.
        switch ((VehicleEventType)msg.ReadByte())
        {
            case VehicleEventType.Mount:
                uuid = msg.ReadUInt16();
                if (uuid != 0)
                {
                    mounter = (PlayerEntity)ENet.i.GetNetworkSubject(uuid);
                    if (mounter != null)
                        Mount(mounter);
                }
                break;
            case VehicleEventType.Unmount:
                Unmount();
                break;
            case VehicleEventType.MountPassenger:
                uuid = msg.ReadUInt16();
                if (uuid != 0)
                {
                    mounter = (PlayerEntity)ENet.i.GetNetworkSubject(uuid);
                    if (mounter != null)
                        AddPassenger(mounter, msg.ReadInt32());
                }
                break;
            case VehicleEventType.UnmountPassenger:
                uuid = msg.ReadUInt16();
                if (uuid != 0)
                {
                    mounter = (PlayerEntity)ENet.i.GetNetworkSubject(uuid);
                    if (mounter != null)
                        RemovePassenger(mounter);
                }
                break;
            case VehicleEventType.Swap:
                uuid = msg.ReadUInt16();
                if (uuid != 0)
                {
                    mounter = (PlayerEntity)ENet.i.GetNetworkSubject(uuid);
                    if (mounter == null) return;
                    // Swap moves the pilot into the next free passenger seat. SwapBack moves a
                    // passenger into the pilot seat.
                    if (mounter == mountedPlayer)
                    {
                        Unmount();
                    }
                    AddPassenger(mounter);
                }
                break;
            case VehicleEventType.SwapBack:
                uuid = msg.ReadUInt16();
                if (uuid != 0)
                {
                    mounter = (PlayerEntity)ENet.i.GetNetworkSubject(uuid);
                    if (mounter == null) return;
                    RemovePassenger(mounter);
                    Mount(mounter);
                }
                break;
            case VehicleEventType.ReceivedHeal:
                healingTimer.reset();
            break;
        }
    }

    /// <summary>
    /// Scans every sack slot without stopping at a match. Each slot holding fuelGUID with charges
    /// left refills energy to maxEnergy and loses one charge, and a slot that reaches 0 charges is
    /// emptied. It always returns false.
    /// </summary>
    public virtual bool ConsumeFuel()
    {
        for (int fuelCheck = 0; fuelCheck < ((VehicleData)data).vehicleSlots; fuelCheck++)
        {

            if (vehicleSack[fuelCheck].TangibleGUID == fuelGUID && vehicleSack[fuelCheck].Charges > 0)
            {
                sendChargeEnergy(maxEnergy, null);
                vehicleSack[fuelCheck].Charges--;
                if (vehicleSack[fuelCheck].Charges == 0)
                { vehicleSack[fuelCheck].Empty(true); }
            }
            
        }
        return false;
    }

    /// <summary>
    /// Runs only on the server or offline. Each one-second window keeps the peak per-frame demand
    /// and drains that amount once when the timer expires. For example, demands of 2, 5 and 3 drain
    /// 5. An empty tank then tries to refuel.
    /// </summary>
    public virtual void ConsumeEnergy()
    {
        if (gc.net.IsClient) return;

        if (energyDrainTimer.expired () == true) {
            energyDrainTimer.reset();
			if (highestEnergyDrain > 0) {
                sendDrainEnergy(highestEnergyDrain, this);
            }
			if (energy <= 0) {
				energy = 0;
                ConsumeFuel();
			}
			highestEnergyDrain = 0;
		} else if (currentEnergyDrain > highestEnergyDrain) {
			highestEnergyDrain = currentEnergyDrain;
		}

        
        
        
    }

    public override bool ApplyEffect(string effectGUID, Entity from)
    {
        // A mechanical vehicle refuses every effect and reports that none was applied.
        if (isMechanical)
            return false;
        return base.ApplyEffect(effectGUID, from);
    }

    /// <summary>
    /// If another player has the sack open, the activator gets a locked message. Offline the
    /// activator becomes the opener at once. A client asks its player link to open the chest, and a
    /// connected server does nothing in this method.
    /// </summary>
    public void OpenInventory(PlayerEntity activator)
    {
        if (Opener != null && Opener != activator)
        {
            activator.playerLink.SendLockedMessage(LockedMessages.Vehicle, opener);
            return;
        }
        if (!gc.net.IsConnected)
        {
            Opener = activator;
            
        }
        else
        {
            if (gc.net.IsClient)
            {
                activator.playerLink.OpenVehicleChest(this);
            }
        }
    }
    
    void CheckVehicleChest()
    {
        
    
        // Releases the lock when the opener is gone from its world's entities, without a close
        // message, when the opener has changed world, or when the opener is more than 10 units
        // away.
        if (Opener == null) return;
        // Check to see if opener is still valid.
        if (!Opener.EOSWorld.entities.Contains(Opener))
        {
            Opener = null;
            return;
        }
    
        // Check to see if the opener has changed world
        if (Opener.currentWorld != currentWorld)
        {
            Close();
            return;
        }

        // Check if opener is too far away from the container
        if (Vector2.Distance(opener.pos, pos) > 10)
        {
            Close();
        }
    }

    public void Close()
    {
        // Only the server tells the opener's link to close the chest UI. Every caller then clears
        // Opener.
        if (Opener == null) return;
        if (gc.net.IsServer)
        {
            opener.playerLink.CloseVehicleChest(this);
        }
        else
        {
        }
        Opener = null;
    }
    
    List<Animation> animationsByIndex;
    int currentAnimationIndex = 0;

    /// <summary>
    /// Only acts when the pilot is the local player. Names missing from anims, or from a non-empty
    /// backgroundAnims, throw on lookup. The new animation is rewound unless stopped, takes over
    /// the current facing, and its index is recorded for packets.
    /// </summary>
    public void SetAnimation(string animationName)
    {
        if (mountedPlayer != EGame.i.getLocalPlayer()) return;
        if (animationName == string.Empty) return;
        Animation newAnim = anims[animationName];
        Animation newBackgroundAnim = null;
        if (backgroundAnims.Count > 0)
        {
            newBackgroundAnim = backgroundAnims[animationName];
        }
        if (newAnim == null) return;
        if (animationsByIndex == null) return;
        if (!animationsByIndex.Contains(newAnim)) return;
        currentAnimationIndex = animationsByIndex.IndexOf(newAnim);
        if (currentAnim != newAnim)
        {
            if(!newAnim.stop)
                newAnim.rewind();
            if (newBackgroundAnim != null && !newBackgroundAnim.stop)
                newBackgroundAnim.rewind();
            bool flip = currentAnim.flipX;
            currentAnim = newAnim;
            currentAnim.flipX = flip;
            if (backgroundAnims.Count > 0)
            {
                currentBackgroundAnim = newBackgroundAnim;
                currentBackgroundAnim.flipX = flip;
            }
        }
    }

    /// <summary>
    /// Used for animations received over the network. Indexes past the list are ignored. The
    /// background animation is found by looking up the name that maps to the new animation.
    /// </summary>
    void SetAnimation(int animationIndex)
    {
        if (animationsByIndex == null) return;
        if (animationIndex >= animationsByIndex.Count) return;
        Animation newAnim = animationsByIndex[animationIndex];
        if (currentAnim != newAnim)
        {
            if (!newAnim.stop)
                newAnim.rewind();
            currentAnimationIndex = animationIndex;
            currentAnim = newAnim;
            foreach (KeyValuePair<string, Animation> entry in anims) if (entry.Value == newAnim && backgroundAnims.ContainsKey(entry.Key)) currentBackgroundAnim = backgroundAnims[entry.Key];
        }
    }
    
	public void DisableJetPackFueLBar(){
		// Marks the effect done so the world drops it, and clears the active flag so update adds
		// it again when the vehicle needs it.
		if(jetPackFuelBar != null)
			jetPackFuelBar.done = true;
		jetPackFuelBarActive = false;
	}
	
	public override void ChangeWorld (World newWorld)
	{
		// The bar is removed from the old world's effects before leaving it. update adds it to the
		// new world.
		DisableJetPackFueLBar ();
		base.ChangeWorld (newWorld);
	}
	
    // Override reciveHeal so clientside healing gets harnessed
    public override void receiveHeal(int amount, Entity from)
    {
        
        // A client tells the server so the ReceivedHeal event reaches the vehicle there, and both
        // sides restart the effect timer before healing.
        if (gc.net.IsClient)
        {
            NetOutgoingMessage healMsg = gc.net.CreateMessage((int)NetMessageType.ReceiveData);
            healMsg.Write((byte)VehicleEventType.ReceivedHeal);
            SendMessage(healMsg, true);
            healingTimer.reset();
        }
        else
        {
            healingTimer.reset();
        }
        base.receiveHeal(amount, from); 
    }

    /// <summary>
    /// This one-second debounce is shared by both swap directions, so pressing again within a
    /// second does nothing.
    /// </summary>
    Timer swapBtnTimer = new Timer(1.0);

    public void SwapPilotPassenger(PlayerEntity activator)
    {
        
        if (!swapBtnTimer.expired()) return;
        swapBtnTimer.reset();
        
        // A client only sends the request. The server or an offline game moves the pilot to a
        // passenger seat directly, and that in turn broadcasts the change.
        if (gc.net.IsClient)
        {
            NetOutgoingMessage swapPilotMsg = gc.net.CreateMessage((int)NetMessageType.ReceiveData);
            swapPilotMsg.Write((byte)VehicleEventType.Swap);
            swapPilotMsg.Write(activator.info.uniqueID);
            SendMessage(swapPilotMsg, true);
        }
        else
        {
            if (activator == mountedPlayer)
            {
                Unmount();
            }
            AddPassenger(activator);
        }
    }
    public void SwapPassengerPilot(PlayerEntity activator)
    {
        if (!swapBtnTimer.expired()) return;
        swapBtnTimer.reset();
        
        // SwapBack is handled like Swap: a client requests it, while the server or offline game
        // removes the passenger and mounts it as pilot.
        if (gc.net.IsClient)
        {
            NetOutgoingMessage swapPilotMsg = gc.net.CreateMessage((int)NetMessageType.ReceiveData);
            swapPilotMsg.Write((byte)VehicleEventType.SwapBack);
            swapPilotMsg.Write(activator.info.uniqueID);
            SendMessage(swapPilotMsg, true);
        }
        else
        {
            RemovePassenger(activator);
            Mount(activator);
        }
    }


    void CheckDecay()
    {
        // Every ten seconds on the server or offline, true damage of decayRate is dealt unless a
        // rider is aboard, a player is among nearEntities, or a repair bay is within 10 units.
        if (gc.net.IsClient) return;
        if (!decayTimer.expired()) return;
        decayTimer.reset();
        // Must be no mounted player.
        if (mountedPlayer != null) return;

        // Must be no passengers
        for (int i = 0; i < passengers.Length; i++)
        {
            if (passengers[i] != null) return;
        }

        // No nearby entities
        for (int i = 0; i < nearEntities.Length; i++)
		{
            // nearEntities ends at its first null entry, so the scan stops there.
            if (nearEntities[i] == null) break;
		    if (nearEntities[i].entityTypeID == (byte)EntityType.Player) return;
		}



        // The distance is measured from each repair bay's Middle to the vehicle's pos, not to its
        // centre.
        EOSWorld.placeableLayer.GetPlaceableByTangibleType("vehiclerepairbay", ref nearbyRepairBays);
        for (int i = 0; i < nearbyRepairBays.Length; i++)
        {
            if (nearbyRepairBays[i] == null) break;
            if (Vector2.Distance(nearbyRepairBays[i].Middle, pos) < 10f)
            {
                
                return;
            }
        }

        // The last argument is gc.net.IsConnected, passed along with the decay damage.
        this.receiveDamage(DamageType.True, ((VehicleData)data).decayRate, this, DamageInfo.None, gc.net.IsConnected);
        
    }
    
    

    void CheckLights()
    {
        VehicleData vehicleData = (VehicleData)data;
        // Lights are created on the first call and positioned from the next call on. A vehicle
        // with no vehicleLights keeps lights null and repeats this check every frame.
        if (lights == null)
        {
            if (vehicleData.vehicleLights.Length > 0)
            {
                lights = new DynamicBeamLight[vehicleData.vehicleLights.Length];
                for (int i = 0; i < vehicleData.vehicleLights.Length; i++)
                {
                    lights[i] = EOSWorld.nLighting.CreateBeamLight(pos, pos, vehicleData.vehicleLights[i].radius, vehicleData.vehicleLights[i].brightness);
                }
            }
        }
        else
        {

            for (int i = 0; i < lights.Length; i++)
            {
                Vector2 pos2 = pos + (size / 2);
                // Light start and end points are relative to the vehicle's centre, and their x is
                // mirrored when facing left. A start of (2, 0.5) becomes centre + (-2, 0.5).
                if (currentAnim.flipX)
                {
                    lights[i].Position = pos2 + new Vector2(vehicleData.vehicleLights[i].start.x * -1, vehicleData.vehicleLights[i].start.y);
                    lights[i].end = pos2 + new Vector2(vehicleData.vehicleLights[i].end.x * -1, vehicleData.vehicleLights[i].end.y);
                }
                else
                {
                    lights[i].Position = pos2 + vehicleData.vehicleLights[i].start;
                    lights[i].end = pos2 + vehicleData.vehicleLights[i].end;
                }
            }
        }
    }

    #region Passengers


    /// <summary>
    /// Returns the player's slot index, or -1 if the player is not aboard. A null argument matches
    /// the first empty seat.
    /// </summary>
    int GetPassengerSlot(PlayerEntity player)
    {
        for (int i = 0; i < passengers.Length; i++)
        {
            if (passengers[i] == player)
            {
                return i;
            }
        }
        return -1;
    }

    int GetEmptyPassengerSlot()
    {
        for (int i = 0; i < passengers.Length; i++)
        {
            if (passengers[i] == null)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Moves the player to the next free seat after its current one, or searches from slot 0 if it
    /// is not aboard. If no later seat is free and there is no pilot, it becomes the pilot.
    /// Otherwise the search wraps around to the earlier seats. If every seat is full, nothing
    /// changes.
    /// </summary>
    void AddPassenger(PlayerEntity player)
    {
        VehicleData vehicleData = this.data as VehicleData;
        int currentslot = GetPassengerSlot(player);
        int start = currentslot;
        if (start == -1)
            start = 0;
        // With three seats, a player in slot 1 and slot 2 free moves to slot 2. If only slot 0 is
        // free and a pilot is present, the wrap-around loop moves the player to slot 0.
        for (int i = start; i < passengers.Length; i++)
        {

            if (passengers[i] == null)
            {
                if (currentslot != -1)
                    RemovePassenger(player);
                AddPassenger(player, i);
                return;
            }
        }
        if (mountedPlayer == null)
        {
            RemovePassenger(player);
            Mount(player);
            return;
        }
        
        for (int i = 0; i < start; i++)
        {
            if (passengers[i] == null)
            {
                if (currentslot != -1)
                    RemovePassenger(player);
                AddPassenger(player, i);
                return;
            }
        }
        

    }
    void AddPassenger(PlayerEntity player, int slot)
    {
        // Writes the slot without checking whether it is occupied. Tools stay allowed only if the
        // slot permits them and its animation is "vehicle-unmounted".
        VehicleData vehicleData = this.data as VehicleData;
        passengers[slot] = player;
        bool allowTools = vehicleData.passengerSlots[slot].allowTools;
        if (vehicleData.passengerSlots[slot].animation != "vehicle-unmounted")
            allowTools = false;
        player.MountPassenger(this, allowTools, passengers[slot].offset.x);
        player.pos = pos;
        player.info.position = pos;
        player.vel = Vector2.zero;
        // The slot index is sent with the player ID so clients seat the player in the same slot
        // through MountPassenger.
        if (gc.net.IsServer)
        {
            NetOutgoingMessage mountPassenger = gc.net.CreateMessage((int)NetMessageType.ReceiveData);
            mountPassenger.Write((byte)VehicleEventType.MountPassenger);
            mountPassenger.Write(player.info.uniqueID);
            mountPassenger.Write(slot);
            SendMessage(mountPassenger, true);
        }

    }

    public void RemovePassenger(PlayerEntity player)
    {
        // Only the first slot holding this player is cleared. The server broadcasts
        // UnmountPassenger after this loop.
        for (int i = 0; i < passengers.Length; i++)
        {
            if (passengers[i] == player)
            {
                passengers[i] = null;
                player.UnmountPassenger(this);
                break;
            }
        }

        if (gc.net.IsServer)
        {
            NetOutgoingMessage unmountPassenger = gc.net.CreateMessage((int)NetMessageType.ReceiveData);
            unmountPassenger.Write((byte)VehicleEventType.UnmountPassenger);
            unmountPassenger.Write(player.info.uniqueID);
            SendMessage(unmountPassenger, true);
        }

        // A local player leaving the vehicle also loses the jetpack fuel bar display.
        if (player == EGame.i.getLocalPlayer())
        {
            this.jetPackFuelBar.visible = false;
        }
    }

    #endregion

}
