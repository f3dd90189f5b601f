/*
 * Turns one frame of input into player actions through Update, which may set the caller's ref
 * didJump flag. On a network client it first checks that the net chunks under and around the
 * player are ready, and shows the loading screen and locks control until they are. It then handles
 * right-click activation, tool triggers gated by meta-stat requirements, zoom, placeable triggers,
 * toolbar and action keys, reload, and finally walking, jumping and jetpack. Early returns skip
 * everything after them, and fields such as lockedViaUI and remainingGraceJump carry state between
 * frames.
 */
using UnityEngine;

public class PlayerControl {
    /// <summary>
    /// Compared squared against the squared player-to-target distance; at an offset of (3, 4) the
    /// squared length is 25, not below 25, so the target counts as out of range.
    /// </summary>
    public const float MAX_ACTIVATE_DISTANCE = 5;

    private bool locked;
    private bool packActivated;
    private bool chunkLoading;

    private PlayerEntity player;

    /// <summary>
    /// Game time of the last placeable trigger; zero means none yet, which lets the first trigger
    /// skip the half-second cooldown.
    /// </summary>
    private double lastTriggerTime;
    private bool wasJumping;
    /// <summary>
    /// Set while the mouse is over UI and cleared only once both mouse buttons are up, so a press
    /// started over UI never reaches the tool.
    /// </summary>
    private bool lockedViaUI;
    /// <summary>
    /// Result of the previous frame's requirement check; starting true lets the warning banner
    /// appear on the first failure.
    /// </summary>
    private bool metRequirements = true;

    private bool controllerAim;

    private Timer loadTimer = new Timer( 1);

    /// <summary>
    /// Seconds left in which a jump is still allowed after leaving the ground; reset to 1 while
    /// standing.
    /// </summary>
    private float remainingGraceJump;

    public PlayerControl(PlayerEntity player)
    {
        this.player = player;
    }

    public bool IsLocked()
    {
        return locked;
    }

    public void Lock()
    {
        locked = true;
    }

    /// <summary>
    /// Zeroes the velocity of the player given to the constructor, so motion from before the lock
    /// does not carry on.
    /// </summary>
    public void Unlock()
    {
        player.vel = Vector2.zero;
        locked = false;
    }

    public void Update(PlayerEntity player, ref bool didJump)
    {
		// On a client, keeps the loading screen up until the net chunks around the player are
		// ready.
		if (gc.net.IsClient)
		{
			// Runs only while the position lies strictly inside the world, away from the outermost
			// row and column on each side.
			if (player.pos.x > 0 && player.pos.x < player.currentWorld.width - 1 && player.pos.y > 0 && player.pos.y < player.currentWorld.height - 1)
			{
				WorldNetChunk chunk = null;

				// In world 1 no chunk is fetched, so chunk stays null and chunkLoading comes out
				// true.
				if (player.currentWorld.worldID != 1)
					ENet.i.getWorldNetChunk(player.pos.x, player.pos.y, player.currentWorld.worldID, out chunk);

				chunkLoading = chunk == null || !chunk.chunkReady || EGame.instance.currentWorld.worldID == 1;

				// Each further 32-unit offset is checked only while everything so far is ready, so
				// the chain stops at the first chunk that is missing or not ready.
				if (!chunkLoading)
				{
					if (player.currentWorld.worldID != 1)
						ENet.i.getWorldNetChunk(player.pos.x + 32, player.pos.y + 32, player.currentWorld.worldID, out chunk);

					chunkLoading = chunk == null || !chunk.chunkReady || EGame.instance.currentWorld.worldID == 1;
				}

				if (!chunkLoading)
				{
					if (player.currentWorld.worldID != 1)
						ENet.i.getWorldNetChunk(player.pos.x + 32, player.pos.y, player.currentWorld.worldID, out chunk);

					chunkLoading = chunk == null || !chunk.chunkReady || EGame.instance.currentWorld.worldID == 1;
				}

				if (!chunkLoading)
				{
					if (player.currentWorld.worldID != 1)
						ENet.i.getWorldNetChunk(player.pos.x, player.pos.y + 32, player.currentWorld.worldID, out chunk);

					chunkLoading = chunk == null || !chunk.chunkReady || EGame.instance.currentWorld.worldID == 1;
				}

				if (!chunkLoading)
				{
					if (player.currentWorld.worldID != 1)
						ENet.i.getWorldNetChunk(player.pos.x - 32, player.pos.y + 32, player.currentWorld.worldID, out chunk);

					chunkLoading = chunk == null || !chunk.chunkReady || EGame.instance.currentWorld.worldID == 1;
				}

				if (!chunkLoading)
				{
					if (player.currentWorld.worldID != 1)
						ENet.i.getWorldNetChunk(player.pos.x - 32, player.pos.y, player.currentWorld.worldID, out chunk);

					chunkLoading = chunk == null || !chunk.chunkReady || EGame.instance.currentWorld.worldID == 1;
				}

				if (!chunkLoading)
				{
					if (player.currentWorld.worldID != 1)
						ENet.i.getWorldNetChunk(player.pos.x, player.pos.y - 32, player.currentWorld.worldID, out chunk);

					chunkLoading = chunk == null || !chunk.chunkReady || EGame.instance.currentWorld.worldID == 1;
				}

				if (!chunkLoading)
				{
					if (player.currentWorld.worldID != 1)
						ENet.i.getWorldNetChunk(player.pos.x - 32, player.pos.y - 32, player.currentWorld.worldID, out chunk);

					chunkLoading = chunk == null || !chunk.chunkReady || EGame.instance.currentWorld.worldID == 1;
				}

				// Open and Lock run only on the change into loading, and Close and Unlock only on
				// the change out, so they stay paired across frames.
				if (!LoadingUI.Loading && chunkLoading)
				{
					LoadingUI.Open();
					LoadingUI.InfoText = "Linking with server...";
					Lock();
				}

				if (LoadingUI.Loading && !chunkLoading)
				{
					LoadingUI.Close();
					Unlock();
				}
			}

			// Forces the loading screen in world 1 even outside the bounds check; no Lock is
			// needed here because the LoadingUI.Loading check further down returns before tool or
			// movement input.
			if (EGame.instance.currentWorld.worldID == 1)
			{
				chunkLoading = true;
				if (!LoadingUI.Loading && chunkLoading)
				{
				LoadingUI.Open();
				}
			}


		}

        // The alternate trigger both activates things here and, further down, is passed to the
        // active tool in the same frame.
        if (UnityEngine.Input.GetMouseButtonDown(1) || EGame.i.keyMapper.IsPressed(KeyActions.ALTERNATE_TRIGGER))
        {
            if (!UIManager.IsMouseInUI())
            {
                Vector2 mouseWorldPos = player.GetTargetPosition();
                Vector2 distance = player.pos - mouseWorldPos;

                // super cheap distance check since we need to activate things in this class
                if (distance.sqrMagnitude < MAX_ACTIVATE_DISTANCE * MAX_ACTIVATE_DISTANCE)
                {
                    bool objectFound = false;

					// A selected EoSEntity takes priority and a placeable under the cursor is
					// tried only without one; activation runs locally first and is then mirrored
					// to the server on a client.
					if (player.Selector.selectedEntity != null && player.Selector.selectedEntity is EoSEntity)
					{
						EoSEntity pickupEntity = (EoSEntity)player.Selector.selectedEntity;

						pickupEntity.Activate(player);
                        objectFound = true;
						if (gc.net.IsClient) 
						{
							player.Network.ActivateEntity(pickupEntity);
						}
					}

                    if (!objectFound)
                    {
                        // then a placeable
                        Placeable placeable = player.EOSWorld.placeableLayer.GetPlaceable(new Point((int)mouseWorldPos.x, (int)mouseWorldPos.y));

                        if (placeable != null)
                        {
                            placeable.Activate(player);

							if (gc.net.IsClient) 
							{
								player.Network.ActivatePlaceable((ushort)mouseWorldPos.x,(ushort)mouseWorldPos.y);
							}
                        }
                    }
                }
                else
                {
                    // Out of range, a selected entity of any type gets the banner; otherwise only
                    // a placeable that CanActivate does. The distance is truncated, so 7.8 units
                    // shows as [7/5].
                    if (player.Selector.selectedEntity != null)
                    {
                        BannerTextUIAPI.AddCenterBannerText("Out of range: " + player.Selector.selectedEntity.name + " [" + (int)distance.magnitude + "/" + (int)MAX_ACTIVATE_DISTANCE + "]", "red");
                    }
                    else
                    {
                        Placeable placeable = player.EOSWorld.placeableLayer.GetPlaceable(new Point((int)mouseWorldPos.x, (int)mouseWorldPos.y));

                        if (placeable != null && placeable.CanActivate())
                        {
                            BannerTextUIAPI.AddCenterBannerText("Out of range: " + placeable.data.name + " [" + (int)distance.magnitude + "/" + (int)MAX_ACTIVATE_DISTANCE + "]", "red");
                        }
                    }
                }
            }
        }

        // A passenger without tool access skips everything below, including zoom, toolbar and
        // movement.
        if (player.passengerIn != null && ! player.allowTool)
            return;

        if(player.mounted != null)
        {
            player.mounted.UpdateControls();
            return;
        }

        // it's a UI thing, don't use the tool
        if(IsLocked() || LoadingUI.Loading)
        {
            // Physics is suspended while locked or loading, and no tool or movement input is read.
            player.ignorePhysics = true;
            return;
        }

        // reset (may be unwanted)
        if (player.passengerIn == null)
        {
            player.ignorePhysics = false;
        }

	    Tool tool = player.Container.getActiveTool();
        if( lockedViaUI && !UnityEngine.Input.GetMouseButton(0) && !UnityEngine.Input.GetMouseButton(1) ) 
        {
            lockedViaUI = false;
        }


        if (!UIManager.IsMouseInUI() && !lockedViaUI)
        {

            if( tool != null )
            { 
                // If any listed meta stat is missing the tool is unusable; the warning shows only
                // when the previous frame passed, so it appears once per change rather than every
                // frame.
                string[] metReqs = tool.GetMetaStats();

                bool didPass = true;

                // check if you met the meta stats
                if(metReqs != null) 
                {
                    for(int i = 0; i < metReqs.Length; ++i) 
                    {
                        if(!player.Container.HasMetaStat(metReqs[i])) 
                        {
                            if(metRequirements)
                            {
                                     BannerTextUIAPI.AddWarningBannerText("Missing requirements to use tool.");
                            }
                            didPass = false;
                            break;
                        }
                    }
                }

                metRequirements = didPass;
                if(!metRequirements) {

					// Still send the button state (false,false) even if it can't be used. 
					// Otherwise a missed button press or release could be skipped over.
					if (gc.net.IsClient) 
					{
						player.Network.SendButtonState(false,false);
					}
                }
                else
                {
					player.LeftTriggerDown = (UnityEngine.Input.GetMouseButton(0) || EGame.i.keyMapper.IsHeld(KeyActions.MAIN_TRIGGER));
					player.RightTriggerDown = (UnityEngine.Input.GetMouseButton(1) || EGame.i.keyMapper.IsHeld(KeyActions.ALTERNATE_TRIGGER));

					// Across these calls the first SendButtonState flag marks the alternate
					// trigger and the second a release; the main-trigger press sends (false,
					// false).
					if (UnityEngine.Input.GetMouseButtonDown(0) || EGame.i.keyMapper.IsPressed(KeyActions.MAIN_TRIGGER) )
					{
						tool.OnMouseDown();
						// Send the networked packet in that handles shooting.
						if (gc.net.IsClient) 
						{
							player.Network.SendButtonState(false,false);
						}
					}

					if (UnityEngine.Input.GetMouseButtonDown(1) || EGame.i.keyMapper.IsPressed(KeyActions.ALTERNATE_TRIGGER))
					{
						if (gc.net.IsClient)
						{
							player.Network.SendButtonState(true,false);
						}
					}
            
					if (UnityEngine.Input.GetMouseButtonUp(0) || EGame.i.keyMapper.IsReleased(KeyActions.MAIN_TRIGGER))
					{
						tool.OnMouseUp();
						if (gc.net.IsClient)
						{
							player.Network.SendButtonState(false,true);
						}
					}
					if (UnityEngine.Input.GetMouseButtonUp(1) || EGame.i.keyMapper.IsReleased(KeyActions.ALTERNATE_TRIGGER))
					{
						if (gc.net.IsClient)
						{
							player.Network.SendButtonState(true,true);
						}
					}
                }

            } 


        }   else {

            // Moving onto UI releases any held trigger: the tool gets OnMouseUp and a release is
            // sent, so nothing stays pressed while the pointer is over UI.
            lockedViaUI = true;

            // so it doesn't keep firing on the next frame
            if (player.LeftTriggerDown)
            {
                player.LeftTriggerDown = false;
                if( tool != null ) {

                    tool.OnMouseUp();
                }
				if (gc.net.IsClient)
				{
					player.Network.SendButtonState(false,true);
				}
            }
            if (player.RightTriggerDown)
            {
                player.RightTriggerDown = false;
                if (tool != null)
                {

                    tool.OnMouseUp();
                }
				if (gc.net.IsClient)
				{
					player.Network.SendButtonState(true,true);
				}
            }
        
        }

        if (EGame.i.keyMapper.IsHeld(KeyActions.ZOOM_IN))
        {
            // Zoom changes by three times gc.system.tick per frame held and stays within 10 to 22;
            // any open placeable PIOS is closed.
            gc.system.zoom = Mathf.Clamp( gc.system.zoom + gc.system.tick * 3, 10, 22);

            PIOSAPI.ClosePlaceablePIOS();
        }
        if (EGame.i.keyMapper.IsHeld(KeyActions.ZOOM_OUT))
        {
            gc.system.zoom = Mathf.Clamp(gc.system.zoom - gc.system.tick * 3, 10, 22);
            PIOSAPI.ClosePlaceablePIOS();
        }

        // user has control of toon
        if (player.passengerIn == null)
        {

		

            // debug -- get rid of me!!
            if (player.Container.GetHeldItem().TangibleGUID == "KIIOTOON_MANIPULATOR")
            {
                // With that held item velocity is zeroed and physics ignored every frame, so only
                // the keys below move the player.
                player.vel = Vector2.zero;
                player.ignorePhysics = true;
            }

            // Checked only for non-passengers; a focused text field ends the frame so typed keys
            // do not reach the bindings below.
            if (UIManager.IsTextFieldFocused())
            {
                return;
            }

            if (player.Container.GetHeldItem().TangibleGUID == "KIIOTOON_MANIPULATOR")
            {
                if (Input.GetKey(KeyCode.W))
                {
                    // WASD moves the position directly by 0.5 per frame, or 5 with LeftShift; W
                    // lowers y.
                    player.pos.y -= 0.5f * (Input.GetKey(KeyCode.LeftShift) ? 10 : 1);
                }
                if (Input.GetKey(KeyCode.S))
                {
                    player.pos.y += 0.5f * (Input.GetKey(KeyCode.LeftShift) ? 10 : 1);
                }
                if (Input.GetKey(KeyCode.A))
                {
                    player.pos.x -= 0.5f * (Input.GetKey(KeyCode.LeftShift) ? 10 : 1);
                }
                if (Input.GetKey(KeyCode.D))
                {
                    player.pos.x += 0.5f * (Input.GetKey(KeyCode.LeftShift) ? 10 : 1);
                }
            }
        }

        if (EGame.i.keyMapper.IsReleased(KeyActions.TRIGGER_PLACEBLE) && !UIManager.IsMouseInUI())
        {
            // Holds the list's lock so code locking the same list cannot change it during the
            // loop.
            lock (player.occupyingPlaceables)
            {
                if (player.occupyingPlaceables.Count > 0)
                {
                    for (int i = 0; i < player.occupyingPlaceables.Count; i++)
                    {
                        Placeable triggerable = player.occupyingPlaceables[i];

                        // If gc.system.Time does not advance during the loop, every entry after
                        // the first triggered one falls within the 0.5-second cooldown and is
                        // skipped.
                        if (lastTriggerTime != 0 && lastTriggerTime + 0.5 > gc.system.Time)
                        {
                            Debug.Log("You're triggering too fast! Cooldown not expired");
                            continue;
                        }

                        if (triggerable != null)
                        {
                            lastTriggerTime = gc.system.Time;

                            triggerable.Trigger(player);
						
							if (gc.net.IsClient) 
							{
								// The placeable is identified to the server by its first area
								// tile, cast to ushort.
								player.Network.TriggerPlaceable((ushort)triggerable.area[0].x,(ushort)triggerable.area[0].y);
							}
                        }
                    }
                }
            }
        }

        // Scroll through the toolbar
        if (EGame.i.keyMapper.IsReleased(KeyActions.TOOLBAR_SHIFT_RIGHT) || (Input.GetAxis(KeyActions.toolbarScrollAxis) > 0 && !UIManager.IsMouseInUI()))
        {
            // reverseToolbar swaps the direction; by default a positive scroll or the right-shift
            // key calls ShiftLeft.
            if (EGame.i.getSettings().reverseToolbar)
            {
                player.Container.toolbar.ShiftRight();
            }
            else
            {
                player.Container.toolbar.ShiftLeft();
            }
            
            if (player == EGame.instance.getLocalPlayer())
            {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("GUI_SELECT1"), player.pos);
            }
        }

        if (EGame.i.keyMapper.IsReleased(KeyActions.TOOLBAR_SHIFT_LEFT) || (Input.GetAxis(KeyActions.toolbarScrollAxis) < 0 && !UIManager.IsMouseInUI()))
        {
            if (EGame.i.getSettings().reverseToolbar)
            {
                player.Container.toolbar.ShiftLeft();
            }
            else
            {
                player.Container.toolbar.ShiftRight();
            }
			if (player == EGame.instance.getLocalPlayer())
            {
			   gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("GUI_SELECT1"), player.pos);
            }
		}

        // The position of a key in ToolbarKeys is the slot index it selects.
        for (int i = 0; i < KeyActions.ToolbarKeys.Length; ++i)
        {
            string s = KeyActions.ToolbarKeys[i];
            if (EGame.i.keyMapper.IsPressed(s))
            {
                player.Container.toolbar.SetSelectedSlot(i);
				if (player == EGame.instance.getLocalPlayer())
				{
					gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("GUI_SELECT1"), player.pos);
				}
            }
        }

        for (int i = 0; i < KeyActions.ActionKeys.Length; ++i)
        {
            if (EGame.i.keyMapper.IsPressed(KeyActions.ActionKeys[i]))
            {
				// On a client the server is told first, then the action set entry with the same
				// index triggers locally.
				if (gc.net.IsClient)
				{
					player.Network.ActivateKit(i);
				}
			
                player.Container.actionSet.Trigger(i);
            }
        }

        //temp - base building
        if (EGame.i.keyMapper.IsPressed(KeyActions.buildMenu))
        {
            EGame.i.showBaseGrid = !EGame.i.showBaseGrid;
        }

        // gun reloads
        if (EGame.i.keyMapper.IsPressed(KeyActions.TOOL_RELOAD_MODE))
        {
            player.Reload();
        }

        // simple jump
        if (EGame.i.keyMapper.IsReleased(KeyActions.JUMP_JETPACK) && player.standing)
        {

            // using current foreground info to avoid hitting
            // invisible platforms seems to have worked, we shall see
            TerrainType fgObstac0 = player.EOSWorld.GetForeground((int)player.pos.x, Mathf.CeilToInt(player.pos.y + player.size.y));
            TerrainType fgObstac1 = player.EOSWorld.GetForeground((int)(player.pos.x - (player.size.x / 2)), Mathf.CeilToInt(player.pos.y + player.size.y));
            TerrainType fgObstac2 = player.EOSWorld.GetForeground((int)(player.pos.x + (player.size.x / 2)), Mathf.CeilToInt(player.pos.y + player.size.y));

            bool gSt0 = (fgObstac0 == 0 || TileRules.IsPlatform(fgObstac0));
            bool gSt1 = (fgObstac1 == 0 || TileRules.IsPlatform(fgObstac1));
            bool gSt2 = (fgObstac2 == 0 || TileRules.IsPlatform(fgObstac2));

            if (gSt0 && gSt1 && gSt2)
            {
                player.OnJump();
                player.pos.y += 0.2f;
            }

        }

        // for the menu thing
        if (EGame.i.keyMapper.IsPressed(KeyActions.examine))
        {
            Vector2 mouseWorldPos = player.GetTargetPosition();

            Placeable placeable = player.EOSWorld.placeableLayer.GetPlaceable(new Point((int)mouseWorldPos.x, (int)mouseWorldPos.y));

            if (placeable != null)
            {
                player.PlaceableManpulator.TargetPlaceable(placeable);
            }
        }

		// Key timer for based jumping
        remainingGraceJump -= Time.deltaTime;

        if (player.standing)
            remainingGraceJump = 1;

        // if we're sitting in a vehicle (passenger), we don't need to do this, since
        // we're entrusting all input to the vehicle controller instead

        // we are limited to pressing left or right to allow pilot to control grapple independently
        if (player.passengerIn == null && player.grappleState != GrapplingStates.Pulling && 
            !player.ignoreMovementControls && player.knockBackDirection == Vector2.zero) 
        {
			if (EGame.i.keyMapper.IsHeld(KeyActions.MOVE_LEFT))
            {
                // Left wins when both directions are held; velocity is set outright to the Speed
                // attribute, not accelerated.
                player.vel.x = -player.Stats.attributes[PlayerAttribute.Speed];
            }

            else if (EGame.i.keyMapper.IsHeld(KeyActions.MOVE_RIGHT))
            {
                player.vel.x = player.Stats.attributes[PlayerAttribute.Speed];
            }
            else
            {
                player.vel.x = 0;
            }

            // slowly reduce remnant velocity
            if (gc.system.Time - player.lastRemnantTime < 1)
            {
                // For up to one second after lastRemnantTime the leftover push decays toward zero
                // and adds to horizontal velocity; the lerp factor is elapsed time over 9, so at
                // 0.45 seconds it shrinks by 5% this frame.
                player.remnantVelocity = Vector2.Lerp(player.remnantVelocity, Vector2.zero, (float)((gc.system.Time - player.lastRemnantTime) / 9));

                player.vel.x += player.remnantVelocity.x;

                // Standing or falling below 0.5 ends the remnant early and sets maxVel.x to 10.
                if (player.standing || Mathf.Abs(player.remnantVelocity.x) < 0.5f)
                {
                    player.lastRemnantTime = 0;
                    player.remnantVelocity = Vector2.zero;
                    player.maxVel.x = 10;
                }
            }

			if (EGame.i.keyMapper.IsPressed(KeyActions.JUMP_JETPACK) )
			{
				// Allowed while standing or within the grace time; zeroing the grace stops a
				// second jump in the air.
				if (player.standing || remainingGraceJump > 0)
				{
                    player.vel.y = -player.Stats.attributes[PlayerAttribute.Jump];
                    player.OnJump();
                    didJump = true;
                    remainingGraceJump = 0;
				}
    		}

            // Letting go of jump while still rising halves upward speed, giving a shorter jump.
            if (wasJumping && EGame.i.keyMapper.IsReleased(KeyActions.JUMP_JETPACK) && player.vel.y < 0)
            {
                player.vel.y *= 0.5f;
                didJump = false;
            }

            wasJumping = EGame.i.keyMapper.IsHeld(KeyActions.JUMP_JETPACK);

            // A press in the air with didJump false turns on the pack if the world allows
            // jetpacks, or there is no world, and gear slot 0 holds an item; didJump may also be
            // set by the caller.
            if (!player.standing && !didJump && EGame.i.keyMapper.IsPressed(KeyActions.JUMP_JETPACK))
            {
				if (player.EOSWorld == null || player.EOSWorld.allowJetpacks)
				{
                    if (!player.Container.gear[0].isEmpty())
                    {
                        player.Stats.ActivatePack();
                        packActivated = true;
                    }
				}
            }

            // The pack stays on only while jump is held.
            if (packActivated && !EGame.i.keyMapper.IsHeld(KeyActions.JUMP_JETPACK))
            {
                player.Stats.DeactivatePack();
                packActivated = false;
            }

            if (player.vel.x != 0)
			    player.flip = player.vel.x < 0;
        }
    }
}
