/*
 * Placeable script for a cryopod that stores cryorods, recharges them over time and serves as a
 * respawn point players bind to. The server, or a single-player game, owns the rod count. OnUpdate
 * adds a rod and reschedules itself after rechargeTime, and Respawn spends one. The Rods setter
 * pushes each change to peers, which apply it in OnReceiveMessage. Each pod tracks its bound
 * players. When it loses power or is removed, they are rebound to the master pod, which can never
 * be removed and activates without power.
 */
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;

[FactoryAttribute("Placeables", "SimpleCryopod")]
public class Cryopod : PlaceableScript
{
    public Timer buffTime = new Timer(15);
    /// <summary>
    /// A reused buffer for the entity range query, holding at most 16 entities per scan.
    /// </summary>
    private Entity[] Targets = new Entity[16];

    List<PlayerEntity> boundPlayers = new List<PlayerEntity>();

    private DynamicPointLight light;
    public bool masterPod = false;
    private Item feederItem = Item.ItemEmpty;

    private int rods;
    public int Rods
    {
        get { return rods; }
        set
        {
            // Only a real change triggers work. It sends the count to peers when connected, then
            // refreshes the cryorod UI.
            if(rods != value)
            {
                rods = value;
                if (gc.net.IsConnected)
                {
                    var netMessage = gc.net.CreateMessage((int)NetMessageType.ReceiveData);
                    netMessage.Write(rods);
                    placeable.SendMessage(netMessage, true);
                }

                StatsUIAPI.SendCryorods();
            }
        }
    }

    public override bool IsUniversalPlaceable() { return true; }

    public override string GetHoverText()
    {
        if (!placeable.IsPowered())
            return placeable.data.name + f.S.A.jn(-1639522830);

        return placeable.data.name;
    }

    public override void OnInit()
    {
        // The master pod is identified by one fixed tangible GUID.
        masterPod = placeable.data.guid == f.S.A.jn(-1639522847);

        buffTime.set((placeable.data as CryopodData).staticEffectTimer);

        placeable.currentAnimation = placeable.animations[f.S.A.jn(-1639520526)];
    }

    public override void OnUpdate()
    {
        if (gc.net.IsClient)
            return;

        Debug.Log(f.S.A.jn(-1639522877));

        // Adds one rod per update cycle up to maxCryorods. A maxCryorods of 0 disables recharging.
        // For example, a pod with max 3 and 0 rods is full after three cycles.
        if (Rods < (placeable.data as CryopodData).maxCryorods && (placeable.data as CryopodData).maxCryorods != 0)
            Rods++;

        // Reschedules this same update after rechargeTime, which makes the recharge recurring.
        placeable.world.placeableLayer.DelayUpdate(placeable, (placeable.data as CryopodData).rechargeTime);
    }

    public void GrantEffect()
    {
        placeable.GetWorld().getEntitiesInRange(placeable.GetPosition(), 7, null, ref Targets);

        foreach (Entity t in Targets)
        {
            // The loop stops at the first empty slot. Only player entities of faction 1 receive
            // the effect.
            if (t == null) return;
            if (t.factionID != 1) continue;
            if (t.entityTypeID != (int)EntityType.Player) continue;

            (t as PlayerEntity).statusEffects.ApplyEffect((placeable.data as CryopodData).staticEffect, t);
        }
        return;
    }


    public override void OnVisibleUpdate()
    {
        // Fires once per staticEffectTimer interval, set in OnInit, and only while the pod is
        // visible and has an effect.
        if (buffTime.expired() && (placeable.data as CryopodData).staticEffect != string.Empty)
        {
            GrantEffect();
            buffTime.reset();
        }

        if (light == null)
            light = placeable.world.nLighting.CreatePointLight(placeable.Middle, 8f, 1f);
    }

    public override bool CanActivate()
    {
        if (masterPod)
            return true;
        
        return placeable.IsPowered();
    }

    public override void onPowerState(bool powered)
    {
        if (!powered)
        {
            // bind all players to master
            var boundList = new List<PlayerEntity>(boundPlayers);

            // The loop runs over a copy because master Bind unbinds each player from its current
            // pod, which can be this one, and that would change boundPlayers mid-loop.
            foreach (PlayerEntity p in boundList)
                EGame.i.GetMasterPod().Bind(p);

            boundPlayers.Clear();
        }
    }

    public override void OnActivate(PlayerEntity activator)
    {

        if (!placeable.CanActivate())
            return;

        if (EGame.i.getLocalPlayer() == activator)
        {
            // Loads the feeder slot and restricts drops into it to the one item
            // ValidateCryopodDrop accepts.
            ItemSlot.SetSlotsItem(GameSlot.Cryopod_Feeder, feederItem);
            ItemSlot.SetSlotsValidateTransfer(GameSlot.Cryopod_Feeder, ValidateCryopodDrop);

            // Tells the UI the rod count and whether this pod is the local player's bound pod.
            UIManager.SendPlaceableMessage(placeable, f.S.A.jn(-1639538129), Rods, EGame.i.GetPod(EGame.i.getLocalPlayer().boundPod) == this);
        }

        if (placeable.data.activateSound != string.Empty)
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(placeable.data.activateSound), placeable.GetPosition());
    }

    public override void OnGUIMessage(string message)
    {

        if (message == f.S.A.jn(-1639538150))
        {
            Debug.Log(f.S.A.jn(-1639538064));
        }
        else if (message == f.S.A.jn(-1639538163))
        {
            Bind(EGame.i.getLocalPlayer());
            var pod = EGame.i.GetPod(EGame.i.getLocalPlayer().boundPod);
            UIManager.SendPlaceableMessage(placeable, f.S.A.jn(-1639537999), pod == this);
        }
    }

    public static bool ValidateCryopodDrop(ItemSlot source, ItemSlot dest)
    {
        if (source.Item.isEmpty())
            return false;

        if (source.Item.TangibleGUID != f.S.A.jn(-1639538001))
            return false;
        
        return true;
    }

    /// <summary>
    /// On a client, this only records the pod locally and sends its first tile's coordinates
    /// through playerLink; the casts to ushort limit each coordinate to 0–65535. Elsewhere the
    /// binding is applied directly.
    /// </summary>
    public void Bind(PlayerEntity player)
    {
        if (gc.net.IsClient)
        {
            ushort x = (ushort)placeable.area[0].x;
            ushort y = (ushort)placeable.area[0].y;
            player.boundPod = placeable.area[0];
            player.playerLink.BindPod(x, y);
            StatsUIAPI.SendCryorods();
        }
        else
        {
            // The player's current pod must exist, since it is unbound before the new binding is
            // set.
            var curBinding = EGame.i.GetPod(player.boundPod);

            curBinding.Unbind(player);

            player.boundPod = placeable.area[0];

            // A single-player game, which is neither client nor server, also stores the binding in
            // the avatar save.
            if (!gc.net.IsServer)
                EGame.i.GetAvatarSave().cryoPod = player.boundPod;


           if(!boundPlayers.Contains(player))
                boundPlayers.Add(player);
         
            StatsUIAPI.SendCryorods();
        }
     
    }

    public override void OnReceiveMessage(NetIncomingMessage msg)
    {
        // Writes the backing field so the received value is not sent out again by the setter.
        rods = msg.ReadInt32();
        StatsUIAPI.SendCryorods();
    }

    public void Unbind(PlayerEntity player)
    {
        if (boundPlayers.Contains(player))
            boundPlayers.Remove(player);
    }

    //burns a cryorod
    public void RodBurn()
    {
        if (gc.net.IsClient)
            return;

        Rods--;

        if (gc.net.IsServer)
        {
            var netMessage = gc.net.CreateMessage((int)NetMessageType.ReceiveData);
            netMessage.Write(Rods);
            placeable.SendMessage(netMessage);
        }
    }

    /// <summary>
    /// Spends one rod on the server or in single player when any remain. The return value is true
    /// only then, so clients always get false. The warp happens whether or not a rod was spent.
    /// </summary>
    public bool Respawn(PlayerEntity player, bool warpTo)
    {
        bool ret = false;
        //Burn the rod only if we have any
        if (!gc.net.IsClient && Rods > 0)
        {
            Rods--;

            if (gc.net.IsServer)
            {
                var netMessage = gc.net.CreateMessage((int)NetMessageType.ReceiveData);
                netMessage.Write(Rods);
                placeable.SendMessage(netMessage);
            }
            ret = true;
        }

        if (warpTo)
            EGame.i.WarpEntity(placeable.Middle, player, placeable.world, false);

        return ret;
    }

    public override void OnPreSave()
    {
        placeable.customData.set(f.S.A.jn(-1639538022), rods);
    }

    public override void OnPostLoad()
    {
        int tempRods = 0;

        placeable.customData.get<int>(f.S.A.jn(-1639538022), out tempRods);

        // Going through the setter pushes the loaded count to peers. The recharge cycle is then
        // restarted.
        Rods = tempRods;

        placeable.world.placeableLayer.DelayUpdate(placeable,
            (placeable.data as CryopodData).rechargeTime);
    }

    public override void OnFieldChanged(string fieldName)
    {
        // Also writes the backing field directly, so a synced field change is not echoed back.
        if (fieldName == f.S.A.jn(-1639538022))
            placeable.customData.get<int>(f.S.A.jn(-1639538022), out rods);
    }

    public override bool CanRemove(PlayerEntity remover)
    {
        // The master pod can never be removed. Any other pod notifies the local UI, and on the
        // server its players are rebound to the master pod before removal is allowed.
        if (masterPod)
            return false;

        if (EGame.i.getLocalPlayer() != null)
            UIManager.SendPlaceableMessage(placeable, f.S.A.jn(-1639538047));

        if (gc.net.IsServer)
        {
            // bind all players to master
            var boundList = new List<PlayerEntity>(boundPlayers);

            foreach (PlayerEntity p in boundList)
            {
                var pod = EGame.i.GetMasterPod();
                 pod.Bind(p);
            }

        }

        return true;
    }

    public override void OnRemoved()
    {
        if (light != null)
            light.Remove();

        // bind all players to master
        var boundList = new List<PlayerEntity>(boundPlayers);

        foreach (PlayerEntity p in boundList)
            EGame.i.GetMasterPod().Bind(p);

        boundPlayers.Clear();

        light = null;
    }

    override public void OnPlaced(PlayerEntity placer)
    {
        //if the cryopod is placed for the first time, have it be depleted
        //so the player doesn't abuse it
        Rods = 0;

        // Warns the local placer when this pod type uses a power node.
        if (placeable.data.powerNodeGUID != string.Empty && placer == EGame.i.getLocalPlayer())
            BannerTextUIAPI.AddWarningBannerText(placeable.data.name + f.S.A.jn(-1639517254));
    }
}
