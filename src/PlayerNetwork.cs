/*
 * Serializes one player's actions and state into Lidgren messages, and applies the matching
 * messages when they arrive. Each sending method builds a message with gc.net.CreateMessage,
 * writes an opcode byte and its payload, and hands it to the player for sending. ReceiveMessage
 * reads the opcode back and routes it to a handler, which must read the fields in exactly the
 * order they were written. CreatePacket and ReceivePacket form a second pair that carries the
 * subject add, update and remove snapshots. currentAmmoForTool is state the two directions share:
 * senders clamp and record it, and receivers overwrite it and push it to the ammo cache through
 * UpdateAmmo.
 */
using UnityEngine;
using Lidgren.Network;

/// <summary>
/// One instance serves the one PlayerEntity given to the constructor. Several senders and handlers
/// check whether that entity is the local player: some send only for it, and some ignore incoming
/// data for it.
/// </summary>
public class PlayerNetwork
{
    /// <summary>
    /// The entity that every outgoing message is sent for and every incoming message is applied to.
    /// CreatePacket and ReceivePacket take their own player parameter, which hides this field
    /// inside those two methods.
    /// </summary>
    PlayerEntity player;
    /// <summary>
    /// Floating name label for a remote player. ReceivePacket creates it in the Add branch, then
    /// flags it removed and clears it in the Remove branch. It stays null for the local player, or
    /// when the player had no world when it was added.
    /// </summary>
    public SpriteText namePlate;

    /// <summary>
    /// Position read from the latest Update snapshot in ReceivePacket. It is stored here and is not
    /// written into player.pos by this class.
    /// </summary>
    public Vector2 targetPosition;

    /// <summary>
    /// Throttle for SendUpdate. A snapshot goes out only when this timer has expired, and the timer
    /// is reset after each send, so calls in between do nothing.
    /// </summary>
    Timer updateTimer = new Timer(0.100f);
    /// <summary>
    /// Last known ammo count for the held tool, kept within 0..255 because it travels as a single
    /// byte. Senders set it from the container before writing it, and receivers set it from the
    /// message and then call UpdateAmmo.
    /// </summary>
    public int currentAmmoForTool;

    public PlayerNetwork(PlayerEntity player)
    {
        this.player = player;
    }

    /// <summary>
    /// ScienceXP is never sent. Unlike the other senders, no NetworkEvent.SubjectMessage byte comes
    /// before the opcode, and the message goes through player.SendMessage. OnSetAttribute reads the
    /// attribute byte and then the float, in that order.
    /// </summary>
    public void SendAttribute(PlayerAttribute attr, float value)
    {
        if (attr == PlayerAttribute.ScienceXP)
        {
            return;
        }
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)PlayerNetworkMessage.SetAttribute);
        m.Write((byte)attr);
        m.Write((float)value);
        player.SendMessage(m, true);
    }

    /// <summary>
    /// Wraps a tool-specific message inside a player message: the contents of msg are appended
    /// after the ToolMessage opcode. OnToolMessage then hands the rest of the incoming stream to
    /// the active tool to decode.
    /// </summary>
    public void SendToolMessage(NetOutgoingMessage msg)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.ToolMessage);
        m.Write(msg);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// The payload is the effect GUID string followed by the applier's unique ID. OnApplyEffect
    /// reads the ID as a UInt16 and resolves it back to an entity.
    /// </summary>
    public void ApplyEffect(string effectGUID, EoSEntity applier)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.ApplyEffect);
        m.Write(effectGUID);
        m.Write(applier.info.uniqueID);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// The value uses Lidgren's variable-length int encoding, so small amounts take fewer bytes.
    /// The receiver must read it with ReadVariableInt32, as ReceiveMessage does.
    /// </summary>
    public void SendResurrectProgress(int resurrectAmount)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.ResurrectProgress);
        m.WriteVariableInt32(resurrectAmount);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Same layout as SendResurrectProgress, but the receiver passes the value to
    /// Death.SetResurrectProgress instead of ApplyResurrectProgress.
    /// </summary>
    public void SendResurrectSet(int resurrectValue)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.ResurrectSet);
        m.WriteVariableInt32(resurrectValue);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// There is no payload; on the receiver the opcode alone triggers Death.Resurrect.
    /// </summary>
    public void SendResurrect()
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.Resurrect);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// The holopet item serializes itself after the opcode. OnHolopetEquip rebuilds it with
    /// Item.Receive and sets it on the container.
    /// </summary>
    public void SendHolopet(Item holopet)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.HolopetEquip);

        holopet.Send(m);

        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// The two bools are written as single bits, so WritePadBits rounds the message up to a byte
    /// boundary. OnRespawn reads both bools and then calls ReadPadBits to stay aligned.
    /// </summary>
    public void SendRespawn(bool boundPod, bool warpToPod)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.Respawn);
        m.Write((bool)boundPod);
        m.Write((bool)warpToPod);
        m.WritePadBits();

        player.info.SendSubjectMessage(player, false, m);
    }

    /// <summary>
    /// Request form with no payload. When the server handles this opcode in OnPickRespawn, it reads
    /// nothing and answers with the five-argument overload below.
    /// </summary>
    public void SendPickRespawn()
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.PickRespawn);
        player.info.SendSubjectMessage(player, false, m);
    }

    /// <summary>
    /// Server reply carrying the rod count of each pod (one byte each), the rounded distance to
    /// each pod (Int32 each) and whether the bound pod is the master pod. The field order must
    /// match the reads in the client branch of OnPickRespawn; the bool goes last, followed by
    /// padding.
    /// </summary>
    public void SendPickRespawn(bool masterBound, byte boundRods, byte masterRods, int boundDistance, int masterDistance)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.PickRespawn);
        m.Write(boundRods);
        m.Write(masterRods);
        m.Write(boundDistance);
        m.Write(masterDistance);
        m.Write(masterBound);
        m.WritePadBits();

        player.info.SendSubjectMessage(player, false, m);
    }

    /// <summary>
    /// Opcode only; the receiver calls Death.Kill.
    /// </summary>
    public void SendKilled()
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.Killed);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Can be called as often as wanted. player.info.SendSubjectUpdated runs only when updateTimer
    /// has expired, and the timer restarts right after.
    /// </summary>
    public void SendUpdate()
    {
        if (updateTimer.expired())
        {
            player.info.SendSubjectUpdated(player);
            updateTimer.reset();
        }
    }

    public void ReloadTool()
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.ReloadTool);
        // The count is clamped before the byte cast because an unchecked cast wraps: 300 would
        // arrive as 44, while the clamp sends 255. The clamped value is also kept in
        // currentAmmoForTool.
        currentAmmoForTool = player.Container.CurrentToolAmmo();
        if (currentAmmoForTool > 255)
            currentAmmoForTool = 255;
        m.Write((byte)currentAmmoForTool);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Writes the effect byte, then the visibility bit plus padding. OnToggleEffect reads them in
    /// the same order because C# evaluates call arguments left to right.
    /// </summary>
    public void ToggleEffect(PlayerEffect effect, bool visible)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage); 
        m.Write((byte)PlayerNetworkMessage.PlayerEffectToggle);
        m.Write((byte)effect);
        m.Write((bool)visible);
        m.WritePadBits();
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// The position floats come first, then the item's own serialization. OnWorldItem reads them in
    /// that order and spawns the item in the player's current world.
    /// </summary>
    public void DropItem(float x, float y, Item item)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.WorldItem);
        m.Write(x);
        m.Write(y);
        item.Send(m);
        player.info.SendSubjectMessage(player, false, m);
    }

    /// <summary>
    /// Only the target's unique ID is sent. OnActivateEntity looks it up again and activates it for
    /// this player if it is an EoSEntity.
    /// </summary>
    public void ActivateEntity(EoSEntity targetEntity)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.ActivateEntity);          
        m.Write(targetEntity.info.uniqueID);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Sends the tile coordinates as two ushorts. OnActivatePlaceable finds the placeable at that
    /// point on the receiver and logs a message if none is there.
    /// </summary>
    public void ActivatePlaceable(ushort x, ushort y)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.ActivatePlaceable);
        m.Write((ushort)x);
        m.Write((ushort)y);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Same layout as ActivatePlaceable, but the receiver calls Placeable.Trigger instead of
    /// Activate.
    /// </summary>
    public void TriggerPlaceable(ushort x, ushort y)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.TriggerPlaceable);
        m.Write((ushort)x);
        m.Write((ushort)y);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Only the local player reports its own mouse buttons; for any other player instance this
    /// returns without sending.
    /// </summary>
    public void SendButtonState(bool right, bool up)
    {
        if (EGame.i.getLocalPlayer() != player)
            return;

        // The two flags pick one of four opcodes; for example, right=true and up=false gives
        // ButtonRightDown. Invalid is only the starting value, and one of the branches always
        // replaces it.
        PlayerNetworkMessage buttonMessage = PlayerNetworkMessage.Invalid;

        if (right)
        {
            if (up)
                buttonMessage = PlayerNetworkMessage.ButtonRightUp;
            else
                buttonMessage = PlayerNetworkMessage.ButtonRightDown;
        }
        else
        {
            if (up)
                buttonMessage = PlayerNetworkMessage.ButtonLeftUp;
            else
                buttonMessage = PlayerNetworkMessage.ButtonLeftDown;
        }

        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)buttonMessage);
        // Writes the has-ammo flag as a bit plus padding, then the clamped ammo byte. Each button
        // case in ReceiveMessage steps past the flag and the padding so it reads the ammo byte at
        // the right position.
        m.Write((bool)player.Container.HasAmmoForCurrentTool());
        m.WritePadBits();
        // Same clamp as in ReloadTool: counts above 255 are sent as 255, so the byte cast cannot
        // wrap.
        currentAmmoForTool = player.Container.CurrentToolAmmo();
        if (currentAmmoForTool > 255)
            currentAmmoForTool = 255;
        m.Write((byte)currentAmmoForTool);
        player.info.SendSubjectMessage(player, true, m);
    }


    /// <summary>
    /// Local player only. Sends an equipment unique ID, which the ArmorChanged handler passes
    /// straight to player.Equip.
    /// </summary>
    public void SendEquip(uint uniqueID)
    {                
        if (EGame.i.getLocalPlayer() != player)
            return;

        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.ArmorChanged);
        m.Write((uint)uniqueID);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Local player only. The slot number must fit in 0..255 because it is cast to one byte, and it
    /// is followed by the tool item. The ToolChanged handler sets the slot before rebuilding the
    /// item.
    /// </summary>
    public void SendTool(int selectedSlot, Item tool)
    {
        if (EGame.i.getLocalPlayer() != player)
            return;

        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.ToolChanged);
        m.Write((byte)selectedSlot);

        tool.Send(m);

        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Local player only; a null item is logged and not sent. The receiving side applies the item
    /// through TangibleData.OnActivateItem only when it is not a client.
    /// </summary>
    public void ActivateItem(Item item)
    {        
        if (EGame.i.getLocalPlayer() != player)
            return;

        if (item == null)
        {
            Debug.Log("no item to activate");
            return;
        }

        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.ActivateItem);

        item.Send(m);

        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Sends only the GUID string, which OnRemoveEffect passes to player.RemoveEffect.
    /// </summary>
    public void RemoveEffect(string effectGUID)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.RemoveEffect);
        m.Write(effectGUID);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// The item is written before the doAll bit, and OnConsumeStack reads them in that order. The
    /// padding brings the message back to a byte boundary.
    /// </summary>
    public void ConsumeStack(Item item, bool doAll)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.ConsumeStack);
        item.Send(m);        
        m.Write((bool)doAll);
        m.WritePadBits();

        player.info.SendSubjectMessage(player, true, m);
    }
    /// <summary>
    /// Sends the target, the acceleration and the length as four floats. OnStartGrapple ignores the
    /// message where this player is the local player; otherwise it calls StartGrapple with a final
    /// argument of true.
    /// </summary>
    public void StartGrapple(Vector2 grappleTarget, float grappleAccel, float grappleLength)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.StartGrapple);
        m.Write((float)grappleTarget.x);
        m.Write((float)grappleTarget.y);
        m.Write((float)grappleAccel);
        m.Write((float)grappleLength);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Opcode only. OnStopGrapple skips the local player and otherwise calls StopGrapple(true).
    /// </summary>
    public void StopGrapple()
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.StopGrapple);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// On the receiver, positive amounts are damage, and zero or negative amounts are heals: an
    /// amount of -15 becomes receiveHeal(15). The target ID goes out as a ushort, which matches the
    /// ReadUInt16 in OnDamageOther.
    /// </summary>
    public void DamageOther(EoSEntity target, int amount, DamageType damageType)
    {
        //send attack to the server.
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.DamageOther);              
        m.Write((ushort)target.info.uniqueID);
        m.Write((int)amount);
        m.Write((byte)damageType);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Sends the kit slot as one byte. OnActivateKit triggers that slot on the player's action set,
    /// if there is one.
    /// </summary>
    public void ActivateKit(int kitSlot)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.ActivateKit);
        m.Write((byte)kitSlot);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Local player only. Writes the slot byte, then the kit item; the KitChanged handler reads
    /// them back in the same order before calling EquipedKit.
    /// </summary>
    public void EquipKit(Item item, int slot)
    {
        if (EGame.i.getLocalPlayer() != player)
            return;

        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.KitChanged);
        m.Write((byte)slot);
        item.Send(m);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Sends the laser FX string, which the receiver passes to player.SetPointDefenseLaser.
    /// </summary>
    public void SetPointDefenseLaser(string laserFX)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.SetPointDefenseLaser);
        m.Write(laserFX);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Sends the beam target as two floats and the duration as a float, which
    /// OnStartPointDefenseLaser reads back in that order.
    /// </summary>
    public void StartPointDefenseLaser(Vector2 beamTarget, float beamTime)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.StartPointDefenseLaser);
        m.Write((float)beamTarget.x);
        m.Write((float)beamTarget.y);
        m.Write((float)beamTime);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Sends the quest GUID string. OnAbortQuest ignores an empty GUID, and also one with no
    /// matching active quest.
    /// </summary>
    public void AbortQuest(string questGUID)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.AbortQuest);
        m.Write(questGUID);
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Writes the category byte, then the amount as a UInt32. OnAddResearchXP adds it through
    /// research.AddXP.
    /// </summary>
    public void AddResearchXP(KnowledgeCategory kcat, uint amount)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.AddResearchXP);
        m.Write((byte)kcat);
        m.Write(amount);
        player.info.SendSubjectMessage(player, false, m);
    }

    /// <summary>
    /// Sends the quest event as one byte. The receiver forwards it to quests.SendGameEvent with a
    /// null second argument.
    /// </summary>
    public void SendQuestUIEvent(QuestGameEvent uiEvent)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.QuestUIEvent);
        m.Write((byte)uiEvent);
        player.info.SendSubjectMessage(player, false, m);
    }

    /// <summary>
    /// Writes the muzzle position and direction as four floats, then the visibility bit with
    /// padding, then the target ID as a ushort.
    /// </summary>
    public void FireSpecialWeapon(Vector2 muzzlePosition, Vector2 muzzleForward, bool visible, EoSEntity target)
    {
        NetOutgoingMessage m = gc.net.CreateMessage(0);
        m.Write((byte)NetworkEvent.SubjectMessage);
        m.Write((byte)PlayerNetworkMessage.FireSpecialWeapon);
        m.Write((float)muzzlePosition.x);
        m.Write((float)muzzlePosition.y);
        m.Write((float)muzzleForward.x);
        m.Write((float)muzzleForward.y);
        m.Write((bool)visible);
        m.WritePadBits();
        // A missing target is sent as ID 0, so the message always has the same layout.
        // OnFireSpecialWeapon reads the ushort in every case.
        if (target == null)
        {
            m.Write((ushort)0);
        }
        else
        {
            m.Write((ushort)target.info.uniqueID);
        }
        player.info.SendSubjectMessage(player, true, m);
    }

    /// <summary>
    /// Writes the payload of a subject snapshot for the player parameter into evt.message. Add
    /// carries the full appearance, gear, holopet, held item and mount. Update carries the
    /// fast-changing state, and Remove carries nothing. The write order in each branch must match
    /// the same branch of ReceivePacket.
    /// </summary>
    public void CreatePacket(SubjectEvent eventType, NetworkEvent evt, PlayerEntity player)
    {
        switch (eventType)
        {
            case SubjectEvent.Add:
                // The name and the gender bit are followed by four appearance GUID strings, then
                // the world ID, then the four visual gear IDs in helmet, back, chest, legs order.
                // ReceivePacket passes each gear ID to player.Equip.
                evt.message.Write(player.name);
                evt.message.Write((bool)player.IsMale);
                evt.message.WritePadBits();
                evt.message.Write(player.hairGUID);
                evt.message.Write(player.hairColorGUID);
                evt.message.Write(player.headGUID);
                evt.message.Write(player.accessoryGUID);
                evt.message.Write(player.info.worldID);
                evt.message.Write(player.Container.GetVisualGear(GearSlot.Helmet));
                evt.message.Write(player.Container.GetVisualGear(GearSlot.Back));
                evt.message.Write(player.Container.GetVisualGear(GearSlot.Chest));
                evt.message.Write(player.Container.GetVisualGear(GearSlot.Legs));
                // The holopet item comes before the held item. ReceivePacket reads two items in
                // that order and gives the first one to the holopet slot.
                player.Container.GetHolopet().Send((NetOutgoingMessage)evt.message);
                player.Container.UpdateActiveTool();
                player.Container.GetHeldItem().Send((NetOutgoingMessage)evt.message);
                // The mount is the last field: the mounted entity's ID, or ushort 0 when the
                // player is not mounted, which ReceivePacket treats as no mount.
                if (player.mounted != null)
                {
                    evt.message.Write(player.mounted.info.uniqueID);
                }
                else
                {
                    evt.message.Write((ushort)0);
                }                
                break;
            case SubjectEvent.Update:
                // Writes the position first, then the world ID, then three state bits padded to a
                // byte, and last the energy as a variable-length int.
                evt.message.Write(player.GetTargetPosition().x);
                evt.message.Write(player.GetTargetPosition().y);
                evt.message.Write(player.info.worldID);
                evt.message.Write(player.flying);
                evt.message.Write(player.showHelmet);
                evt.message.Write(player.flip);                
                evt.message.WritePadBits();
                evt.message.WriteVariableInt32(player.energy);
                break;
            case SubjectEvent.Remove:
                break;
        }
    }

    /// <summary>
    /// Reads the opcode byte and dispatches on it; an opcode with no case is read and then ignored.
    /// Handlers read their payload from the same message, so each case must read exactly what its
    /// sender wrote.
    /// </summary>
    public void ReceiveMessage(NetIncomingMessage msg)
    {
        PlayerNetworkMessage opcode = (PlayerNetworkMessage)msg.ReadByte();
        switch (opcode)
        {
            case PlayerNetworkMessage.ToolMessage:
                OnToolMessage(msg);
                break;
            case PlayerNetworkMessage.ApplyEffect:
                OnApplyEffect(msg);
                break;
            case PlayerNetworkMessage.ResurrectProgress:
                player.Death.ApplyResurrectProgress(msg.ReadVariableInt32());
                break;
            case PlayerNetworkMessage.ResurrectSet:
                player.Death.SetResurrectProgress(msg.ReadVariableInt32());
                break;
            case PlayerNetworkMessage.Resurrect:
                player.Death.Resurrect();
                break;
            case PlayerNetworkMessage.ActivateEntity:
                OnActivateEntity(msg);
                break;            
            case PlayerNetworkMessage.HolopetEquip:
                OnHolopetEquip(msg);
                break;
            case PlayerNetworkMessage.Respawn:
                OnRespawn(msg);
                break;
            case PlayerNetworkMessage.PickRespawn:
                OnPickRespawn(msg);
                break;
            case PlayerNetworkMessage.Killed:
                player.Death.Kill();
                break;            
            case PlayerNetworkMessage.PlayerEffectToggle:
                OnToggleEffect(msg);
                break;
            case PlayerNetworkMessage.WorldItem:
                OnWorldItem(msg);
                break;
            case PlayerNetworkMessage.ActivatePlaceable:
                OnActivatePlaceable(msg);
                break;
            case PlayerNetworkMessage.TriggerPlaceable:
                OnTriggerPlaceable(msg);
                break;
            case PlayerNetworkMessage.ArmorChanged:
                {
                    uint uniqueID = msg.ReadUInt32();
                    player.Equip(uniqueID);
                }
                break;
            case PlayerNetworkMessage.ToolChanged:
                {
                    // The selected slot is read before the item because SendTool writes it first.
                    // The item is then rebuilt from the stream and becomes the held item.
                    player.Container.toolbar.SelectedSlot = msg.ReadByte();
                    Item item = new Item();
                    item.Receive(msg);
                    if (player.Container != null)
                    {
                        player.Container.SetHeldItem(item);
                    }
                }
                break;
            case PlayerNetworkMessage.ReloadTool:
                // Reload runs first. Then the ammo byte written by ReloadTool replaces
                // currentAmmoForTool, and UpdateAmmo pushes it to the ammo cache.
                player.Reload();
                currentAmmoForTool = msg.ReadByte();
                UpdateAmmo();
                break;
            case PlayerNetworkMessage.ButtonLeftDown:
                player.LeftTriggerDown = true;
                // Steps past the has-ammo bit and its padding from SendButtonState, so the
                // following ReadByte lands on the ammo count. The other three button cases do the
                // same.
                msg.ReadBoolean();
                msg.ReadPadBits();
                currentAmmoForTool = msg.ReadByte();
                UpdateAmmo();
                break;
            case PlayerNetworkMessage.ButtonLeftUp:
                player.LeftTriggerDown = false;
                // Releasing the left button also tells the active tool through OnMouseUp; when the
                // container or the tool is missing, that call is skipped.
                if (player.Container != null && player.Container.getActiveTool() != null)
                {
                    player.Container.getActiveTool().OnMouseUp();
                }
                msg.ReadBoolean();
                msg.ReadPadBits();
                currentAmmoForTool = msg.ReadByte();
                UpdateAmmo();
                break;
            case PlayerNetworkMessage.ButtonRightDown:
                player.RightTriggerDown = true;
                msg.ReadBoolean();
                msg.ReadPadBits();
                currentAmmoForTool = msg.ReadByte();
                UpdateAmmo();
                break;
            case PlayerNetworkMessage.ButtonRightUp:
                player.RightTriggerDown = false;
                msg.ReadBoolean();
                msg.ReadPadBits();
                currentAmmoForTool = msg.ReadByte();
                UpdateAmmo();
                break;
            case PlayerNetworkMessage.ActivateItem:
                OnActivateItem(msg);
                break;
            case PlayerNetworkMessage.RemoveEffect:
                OnRemoveEffect(msg);
                break;
            case PlayerNetworkMessage.ConsumeStack:
                OnConsumeStack(msg);
                break;
            case PlayerNetworkMessage.SetAttribute:
                OnSetAttribute(msg);
                break;
            case PlayerNetworkMessage.StartGrapple:
                OnStartGrapple(msg);
                break;
            case PlayerNetworkMessage.StopGrapple:
                OnStopGrapple();
                break;
            case PlayerNetworkMessage.DamageOther:
                OnDamageOther(msg);
                break;
            case PlayerNetworkMessage.ActivateKit:
                OnActivateKit(msg);
                break;
            case PlayerNetworkMessage.KitChanged:
                {
                    // The slot is read before the kit item, matching the write order in EquipKit.
                    int slot = msg.ReadByte();
                    Item kitItem = new Item();
                    kitItem.Receive(msg);
                    if (player.Container != null)
                    {
                        player.Container.EquipedKit(kitItem, slot);
                    }
                }
                break;
            case PlayerNetworkMessage.SetPointDefenseLaser:
                player.SetPointDefenseLaser(msg.ReadString());
                break;
            case PlayerNetworkMessage.StartPointDefenseLaser:
                OnStartPointDefenseLaser(msg);
                break;
            case PlayerNetworkMessage.AbortQuest:
                OnAbortQuest(msg);
                break;
            case PlayerNetworkMessage.AddResearchXP:
                OnAddResearchXP(msg);
                break;
            case PlayerNetworkMessage.QuestUIEvent:
                OnQuestUIEvent(msg);
                break;
            case PlayerNetworkMessage.FireSpecialWeapon:
                OnFireSpecialWeapon(msg);
                break;
        }
    }

    /// <summary>
    /// Both fields are read before the local-player check, so the message is fully consumed either
    /// way. The local player's own attribute values are never overwritten from the network.
    /// </summary>
    private void OnSetAttribute(NetIncomingMessage msg)
    {
        PlayerAttribute attr = (PlayerAttribute)msg.ReadByte();
        float amount = (float)msg.ReadFloat();
        if (EGame.i.getLocalPlayer() == player)
        {
            return;
        }
        player.Stats.attributes[attr] = (float)amount;

    }

    /// <summary>
    /// Applies a snapshot written by CreatePacket to the player parameter. Add builds the avatar,
    /// places it in its world and restores gear, holopet, held item and mount. Update refreshes
    /// movement state, and Remove detaches name plate, tool, holopet, mount and passenger links.
    /// Any exception in these steps is caught and logged with the event type, so it stops that
    /// branch where it happened and does not reach the caller.
    /// </summary>
    public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt, PlayerEntity player)
    {
        Item item = null;
        Tool activeTool = player.Container.getActiveTool();
        World world = player.EOSWorld;
        EdgeDynamicWorld edge = player.EOSWorld;
        try
        {
            switch (eventType)
            {
                case SubjectEvent.Add:
                    AvatarSave save = new AvatarSave();
                    save.name = evt.message.ReadString();
                    save.isMale = evt.message.ReadBoolean();
                    evt.message.ReadPadBits();
                    save.hair = evt.message.ReadString();
                    save.hairColor = evt.message.ReadString();
                    save.head = evt.message.ReadString();
                    save.accessory = evt.message.ReadString();

                    // The world ID is read after the appearance strings. The world is resolved and
                    // assigned to currentWorld, and the player is added to it after its settings
                    // are loaded.
                    player.info.worldID = evt.message.ReadUInt16();
                    world = EGame.i.getWorldByID(player.info.worldID);
                    player.currentWorld = world;
                    player.LoadSettings(new PlayerEntitySettings() { save = save });
                    world.addEntity(player);

                    player.Equip(evt.message.ReadUInt32()); //helmet
                    player.Equip(evt.message.ReadUInt32()); //Back
                    player.Equip(evt.message.ReadUInt32()); //Chest
                    player.Equip(evt.message.ReadUInt32()); //Legs

                    item = new Item();
                    item.Receive((NetIncomingMessage)evt.message);
                    player.Container.SetHolopet(item);

                    // The second item is the held item. It is read here to keep to the stream
                    // order, but it is assigned only after the mount is handled.
                    item = new Item();
                    item.Receive((NetIncomingMessage)evt.message);

                    ushort mountUniqueID = evt.message.ReadUInt16();
                    // A mount ID of 0 means not mounted. A nonzero ID that does not resolve to a
                    // subject is skipped.
                    if (mountUniqueID > 0)
                    {
                        Vehicle mount = (Vehicle)ENet.i.GetNetworkSubject(mountUniqueID);
                        if (mount != null)
                        {
                            mount.Mount(player);
                        }
                    }

                    player.Container.SetHeldItem(item);

                    // The name plate and the social entry are created only for remote players in a
                    // loaded world. The social list also requires a client and a nonzero unique
                    // ID.
                    if (player != EGame.i.getLocalPlayer() && player.EOSWorld != null)
                    {
                        namePlate = player.EOSWorld.spriteTextManager.CreateText(player.name, Vector2.zero, Color.white, -1.0f, SpriteTextType.Static, SpriteTextFont.Medium, SpriteTextAlignment.Middle);
                        
                        if (gc.net.IsClient && player.info.uniqueID != 0)
                        {
                            SocialUIAPI.AddPlayer(player.name, (int)player.info.uniqueID);
                        }
                    }


                    break;
                case SubjectEvent.Update:
                    // The position from the wire becomes targetPosition, not the live position.
                    // info.position below takes player.pos, which this method does not change.
                    targetPosition = new Vector2(evt.message.ReadFloat(), evt.message.ReadFloat());
                    ushort worldId = evt.message.ReadUInt16();
                    // A different world ID moves the player with ChangeWorld before the remaining
                    // fields are read; an equal ID leaves the world alone.
                    if (worldId != player.currentWorld.worldID)
                    {
                        player.ChangeWorld(EGame.i.getWorldByID(worldId));

                    }
                    player.flying = evt.message.ReadBoolean();
                    player.showHelmet = evt.message.ReadBoolean();
                    player.flip = evt.message.ReadBoolean();
                    evt.message.ReadPadBits();
                    player.energy = evt.message.ReadVariableInt32();
                    player.info.position = player.pos;
                    player.info.worldID = worldId;

                    // On the server, the sending client's observer is moved to the player's world
                    // and position. The player's update is then sent on, and the observer update
                    // follows.
                    if (gc.net.IsServer)
                    {
                        evt.client.observer.worldID = worldId;
                        evt.client.observer.position = player.pos;
                        player.info.SendSubjectUpdated(player);
                        evt.client.observer.SendObserverUpdate();
                    }
                    break;
                case SubjectEvent.Remove:                                        
                    // The name plate is flagged removed and the reference is dropped, so a later
                    // Remove finds null and skips this step.
                    if (namePlate != null)
                    {
                        namePlate.removed = true;
                    }
                    namePlate = null;
                    if (player.Container.getActiveTool() != null)
                    {
                        player.Container.getActiveTool().Unequip();
                    }
                    player.RemoveHolopetFromWorld();
                    if (player.mounted != null)
                    {
                        player.mounted.Unmount();
                    }
                    if (player.passengerIn != null)
                    {
                        player.passengerIn.RemovePassenger(player);
                    }                   

                    // Clients also drop the player from the social list, matching the AddPlayer
                    // call in the Add branch.
                    if (gc.net.IsClient)
                    {
                        SocialUIAPI.RemovePlayer(player.info.uniqueID);
                    }
                    break;
            }
        }
        catch
        {
            Debug.Log("Error receiving player joined packet event type: " + eventType);
        }
    }

    #region Event Handlers

    /// <summary>
    /// The active tool decodes the rest of the message itself, in the form packed by
    /// SendToolMessage.
    /// </summary>
    private void OnToolMessage(NetIncomingMessage msg)
    {
        Tool tool = player.Container.getActiveTool();        
        tool.OnReceiveMessage(msg);        
    }

    /// <summary>
    /// The applier is resolved from its UInt16 ID. Because of the as cast, a subject that is not an
    /// Entity is passed on as null.
    /// </summary>
    private void OnApplyEffect(NetIncomingMessage msg)
    {
        string effectGUID = msg.ReadString();
        ushort applierUniqueID = msg.ReadUInt16();
        player.ApplyEffect(effectGUID, gc.net.GetNetworkSubject(applierUniqueID) as Entity);
    }

    /// <summary>
    /// A subject that is not an EoSEntity, including a failed lookup, is ignored.
    /// </summary>
    private void OnActivateEntity(NetIncomingMessage msg)
    {
        ushort uniqueID = msg.ReadUInt16();
        INetworkSubject activatedEntity = ENet.i.GetNetworkSubject(uniqueID);
        if (activatedEntity is EoSEntity)
        {
            ((EoSEntity)activatedEntity).Activate(player);
        }
    }

    private void OnHolopetEquip(NetIncomingMessage msg)
    {
        Item holopet = new Item();
        holopet.Receive(msg);
        player.Container.SetHolopet(holopet);
    }

    private void OnSetTile(NetIncomingMessage msg)
    {
        ushort tx = msg.ReadUInt16();
        ushort ty = msg.ReadUInt16();
        bool foreground = msg.ReadBoolean();
        msg.ReadPadBits();
        TerrainType terrainType = (TerrainType)msg.ReadByte();            
        if (player.EOSWorld != null)
        {
            if (foreground)
            {
                player.EOSWorld.SetForeground(tx, ty, terrainType, false);
            }
            else
            {
                player.EOSWorld.SetBackground(tx, ty, terrainType, false);
            }
        }
    }

    /// <summary>
    /// The respawn is applied locally first; the server then sends the same flags out again through
    /// SendRespawn.
    /// </summary>
    private void OnRespawn(NetIncomingMessage msg)
    {        
        bool boundPod = msg.ReadBoolean();
        bool warpToPod = msg.ReadBoolean();
        msg.ReadPadBits();
        player.Death.Respawn(boundPod, warpToPod);

        if (gc.net.IsServer)
        {
            SendRespawn(boundPod, warpToPod);
        }
    }

    /// <summary>
    /// Server and client handle this opcode in different ways: the server gets the empty request
    /// and answers it, and the client gets the answer and reads the five fields.
    /// </summary>
    private void OnPickRespawn(NetIncomingMessage msg)
    {        
        if (gc.net.IsServer)
        {
            Cryopod masterPod = EGame.i.GetMasterPod();
            Cryopod boundPod = EGame.i.GetPod(player.boundPod);

            // The distances from each pod's middle to the player are rounded to whole units for
            // the Int32 fields; for example, 12.6 becomes 13.
            int boundDistance = Mathf.RoundToInt(Vector2.Distance(boundPod.placeable.Middle, player.pos));
            int masterDistance = Mathf.RoundToInt(Vector2.Distance(masterPod.placeable.Middle, player.pos));
            // masterBound is true when the player's bound pod and the master pod are the same
            // object. The rod counts are cast to bytes for the reply.
            bool masterBound = boundPod == masterPod;

            SendPickRespawn(masterBound, (byte)boundPod.Rods, (byte)masterPod.Rods, boundDistance, masterDistance);
        }
        else
        {
            byte boundRods = msg.ReadByte();
            byte masterRods = msg.ReadByte();
            int boundDistance = msg.ReadInt32();
            int masterDistance = msg.ReadInt32();
            bool masterBound = msg.ReadBoolean();
            msg.ReadPadBits();
            player.Death.PickRespawn(masterBound, boundRods, masterRods, boundDistance, masterDistance);
        }
    }
    
    private void OnToggleEffect(NetIncomingMessage msg)
    {
        player.SFX.ToggleEffect((PlayerEffect)msg.ReadByte(), (bool)msg.ReadBoolean());
        msg.ReadPadBits();
    }

    private void OnAddPlaceable(NetIncomingMessage msg)
    {
        ushort tx = msg.ReadUInt16();
        ushort ty = msg.ReadUInt16();
        uint placeableGUID = msg.ReadUInt32();
        CustomData customData = new CustomData();
        customData.Receive(msg);

        bool flip = msg.ReadBoolean();
        msg.ReadPadBits();

        if (player.EOSWorld != null)
        {
            if (player.EOSWorld.Place(EGame.i.getDatabase().getTangible<PlaceableData>(placeableGUID), tx, ty, flip))
            {
                Placeable placeable = player.EOSWorld.placeableLayer.GetPlaceable(new Point(tx, ty));
                if (placeable != null)
                {
                    placeable.customData = customData;
                }
            }
        }
    }

    /// <summary>
    /// The position is read before the item, matching DropItem. Without an EOSWorld, the item is
    /// still read from the message but not spawned.
    /// </summary>
    private void OnWorldItem(NetIncomingMessage msg)
    {
        Vector2 pos = new Vector2(msg.ReadFloat(), msg.ReadFloat());
        Item item = new Item();        
        item.Receive(msg);
        if (player.EOSWorld != null)
        {
            WorldItem.CreateWorldItem(pos.x, pos.y, player.currentWorld, item);
        }
    }

    private void OnFillTile(NetIncomingMessage msg)
    {
        ushort tx = msg.ReadUInt16();
        ushort ty = msg.ReadUInt16();
        bool foreground = msg.ReadBoolean();
        msg.ReadPadBits();
        TerrainType terrainType = (TerrainType)msg.ReadByte();
        if (player.EOSWorld != null)
        {
            player.EOSWorld.Fill(foreground, tx, ty, terrainType, true);
        }
    }

    private void OnRemoveTile(NetIncomingMessage msg)
    {
        ushort tx = msg.ReadUInt16();
        ushort ty = msg.ReadUInt16();
        bool foreground = msg.ReadBoolean();
        msg.ReadPadBits();
        if (player.EOSWorld != null)
        {
            player.EOSWorld.Dig(foreground, gc.net.IsServer, tx, ty, true);
        }
    }

    private void OnActivatePlaceable(NetIncomingMessage msg)
    {
        ushort tx = msg.ReadUInt16();
        ushort ty = msg.ReadUInt16();
        if (player.EOSWorld != null)
        {
            Placeable placeable = player.EOSWorld.placeableLayer.GetPlaceable(new Point(tx, ty));

            if (placeable != null)
            {
                placeable.Activate(player);
            }
            else
            {
                // A missing placeable is only logged with the tile and world, and nothing is
                // activated.
                Debug.Log("No placeable to activate at Location(" + tx + "," + ty + ") for World: " + player.EOSWorld.name + " id: " + player.info.worldID);
            }
        }
    }

    private void OnTriggerPlaceable(NetIncomingMessage msg)
    {
        ushort tx = msg.ReadUInt16();
        ushort ty = msg.ReadUInt16();
        if (player.EOSWorld != null)
        {
            Placeable placeable = player.EOSWorld.placeableLayer.GetPlaceable(new Point(tx, ty));

            if (placeable != null)
            {
                placeable.Trigger(player);
            }
            else
            {
                Debug.Log("No placeable to trigger at Location(" + tx + "," + ty + ") for World: " + player.EOSWorld.name + " id: " + player.info.worldID);
            }
        }
    }

    private void OnRemovePlaceable(NetIncomingMessage msg)
    {
        ushort tx = msg.ReadUInt16();
        ushort ty = msg.ReadUInt16();
        if (player.EOSWorld != null)
        {
            Placeable placeable = player.EOSWorld.placeableLayer.GetPlaceable(new Point(tx, ty));
            if (placeable != null)
            {
                player.EOSWorld.placeableLayer.RemovePlaceable(placeable, false, true, player);
            }
        }
    }

    /// <summary>
    /// The item is always read, but only a non-client applies it, so a client that receives this
    /// opcode does nothing further.
    /// </summary>
    private void OnActivateItem(NetIncomingMessage msg)
    {
        Item item = new Item();
        item.Receive(msg);
        if (!gc.net.IsClient)
        {
            TangibleData.OnActivateItem(item, player);
        }
    }

    private void OnRemoveEffect(NetIncomingMessage msg)
    {
        string effectGUID = msg.ReadString();
        player.RemoveEffect(effectGUID);
    }

    /// <summary>
    /// Non-clients award research XP and remove charges. With doAll, an item with 4 charges and 5
    /// researchPoints gives 20 XP and removes 4 charges; otherwise it gives 5 XP and removes 1
    /// charge.
    /// </summary>
    private void OnConsumeStack(NetIncomingMessage msg)
    {
        Item item = new Item();
        item.Receive(msg);
        bool doAll = msg.ReadBoolean();
        msg.ReadPadBits();
        if (!gc.net.IsClient)
        {
            ConsumableData data = item.getTangibleData() as ConsumableData;
            if (doAll)
            {
                player.Stats.research.AddXP(data.MyResearchType, (uint)(data.researchPoints * item.Charges), true);
                player.Container.inventory.RemoveCharge(item.TangibleGUID, item.Charges);
            }
            else
            {
                player.Stats.research.AddXP(data.MyResearchType, (uint)data.researchPoints, true);
                player.Container.inventory.RemoveCharge(item.TangibleGUID, 1);
            }
        }
    }

    /// <summary>
    /// For the local player, this returns before reading the payload. For other players, the
    /// grapple is replayed with a final argument of true.
    /// </summary>
    private void OnStartGrapple(NetIncomingMessage msg)
    {
        if (EGame.i.getLocalPlayer() == player)
        {
            return;
        }
        Vector2 target = Vector2.zero;
        target.x = msg.ReadFloat();
        target.y = msg.ReadFloat();
        float accel = msg.ReadFloat();
        float length = msg.ReadFloat();

        player.StartGrapple(target, accel, length, true);
    }

    private void OnStopGrapple()
    {
        if (EGame.i.getLocalPlayer() == player)
        {
            return;
        }        
        player.StopGrapple(true);
    }

    /// <summary>
    /// A missing target ends the handler. Player targets are cast to PlayerEntity so that the
    /// PlayerEntity versions of receiveDamage and receiveHeal are called, and any other target uses
    /// the EoSEntity versions. An amount of 0 takes the heal path with 0.
    /// </summary>
    private void OnDamageOther(NetIncomingMessage msg)
    {
        ushort targetUniqueID = msg.ReadUInt16();
        int amount = msg.ReadInt32();
        DamageType damageType = (DamageType)msg.ReadByte();

        EoSEntity target = (EoSEntity)ENet.i.GetNetworkSubject(targetUniqueID);

        if (target == null)
        {
            return;
        }

        if (target.entityTypeID == (byte)EntityType.Player)
        {
            if (amount > 0)
            {
                ((PlayerEntity)target).receiveDamage(damageType, amount, player, DamageInfo.None, true);
            }
            else
            {
                ((PlayerEntity)target).receiveHeal(-amount, player);
            }
        }
        else
        {
            if (amount > 0)
            {
                target.receiveDamage(damageType, amount, player, DamageInfo.None, true);
            }
            else
            {
                target.receiveHeal(-amount, player);
            }
        }
    }

    /// <summary>
    /// The slot byte is read even when the player has no action set; in that case the trigger is
    /// skipped.
    /// </summary>
    private void OnActivateKit(NetIncomingMessage msg)
    {
        int kitSlot = msg.ReadByte();

        if (player.Container.actionSet == null)
        {
            return;
        }
        player.Container.actionSet.Trigger(kitSlot);
    }

    private void OnStartPointDefenseLaser(NetIncomingMessage msg)
    {
        Vector2 beamTarget = Vector2.zero;
        beamTarget.x = msg.ReadFloat();
        beamTarget.y = msg.ReadFloat();
        float beamTime = msg.ReadFloat();

        player.StartPointDefenseLaser(beamTarget, beamTime);
    }
    
    private void OnAbortQuest(NetIncomingMessage msg)
    {        
        string questGUID = msg.ReadString();
        if (questGUID != string.Empty)
        {
            Quest activeQuest = player.Stats.quests.GetActiveQuest(questGUID);
            if (activeQuest != null)
            {
                // The quest is set to Failed and flagged for removal before Abort runs.
                activeQuest.SetState(QuestState.Failed);
                activeQuest.markToRemove = true;
                activeQuest.Abort();
            }
        }
    }

    private void OnAddResearchXP(NetIncomingMessage msg)
    {
        KnowledgeCategory kcat = (KnowledgeCategory)msg.ReadByte();
        uint amount = msg.ReadUInt32();
        player.Stats.research.AddXP(kcat, amount, true);
    }

    private void OnQuestUIEvent(NetIncomingMessage msg)
    {
        QuestGameEvent uiEvent = (QuestGameEvent)msg.ReadByte();
        player.Stats.quests.SendGameEvent(uiEvent, null);
    }
    
    /// <summary>
    /// All fields, including the target ID, are read before the guard. Special fire is replayed
    /// only on clients, only for remote players, and only when they hold a non-empty item with an
    /// active tool.
    /// </summary>
    private void OnFireSpecialWeapon(NetIncomingMessage msg)
    {
        Vector2 muzzlePosition = Vector2.zero;
        muzzlePosition.x = msg.ReadFloat();
        muzzlePosition.y = msg.ReadFloat();
        Vector2 muzzleForward = Vector2.zero;
        muzzleForward.x = msg.ReadFloat();
        muzzleForward.y = msg.ReadFloat();
        bool visible = msg.ReadBoolean();
        msg.ReadPadBits();
        EoSEntity target = null;
        ushort targetUniqueID = msg.ReadUInt16();
        target = (EoSEntity)ENet.i.GetNetworkSubject(targetUniqueID);

        if (gc.net.IsClient && player != EGame.i.getLocalPlayer() && !player.Container.GetHeldItem().isEmpty() && player.Container.getActiveTool() != null)
        {
                player.Container.getActiveTool().FireSpecial(muzzlePosition, muzzleForward, visible, target);
        }
    }

    #endregion

    /// <summary>
    /// Pushes currentAmmoForTool into the container's ammo cache under the active tool's ammo type.
    /// This happens only on clients, for remote players, when there is a non-empty held item and an
    /// active tool; otherwise the value just stays in the field.
    /// </summary>
    private void UpdateAmmo()
    {
        if (gc.net.IsClient && player != EGame.i.getLocalPlayer() && !player.Container.GetHeldItem().isEmpty() && player.Container.getActiveTool() != null)
        {
            player.Container.ammoCache.SetAmmo(player.Container.getActiveTool().data.ammoType, currentAmmoForTool);
        }
    }
}
