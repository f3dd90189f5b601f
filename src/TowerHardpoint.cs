/*
 * A build spot for one tower, whose type and upgrade level are kept in the placeable's customData
 * and rebuilt by OnPostLoad. The local player's UI sends BUILD_<type>, UPGRADE and DESTROY
 * messages. Each spends inventory charges where needed, applies the change here and, on a client,
 * sends a TowerPacket so that OnReceiveMessage repeats it on the other side. The tower's behavior
 * lives in a TowerScript created by reflection from towerScripts, which receives the update, draw,
 * upgrade and network calls.
 */
using System;
using System.Linq;
using UnityEngine;
using Lidgren.Network;

[Factory("Placeables", "TowerHardpoint")]
public class TowerHardpoint : PlaceableScript
{
    /// <summary>
    /// Indexed by (int)TowerType, like the two cost tables, so their order must match the enum.
    /// Slot 0 is the no-tower case.
    /// </summary>
    static readonly Type[] towerScripts = new Type[]
    {
        null,               // No tower
        typeof(ProjectileTower),
        typeof(BeamTower),
        typeof(AOETower), 
        typeof(SlowTower)
    };

    // Cost of tower, by Tower ID
    static readonly int[] towerCost = new int[]
    {
        0,              // No tower
        5,              // Projectile
        5,              // Beam
        5,              // AoE
        5               // Ice
    };

    // Cost of upgrades, by Tower ID
    static readonly int[] upgradeCost = new int[]
    {
        0,              // No tower
        15,              // Projectile
        15,              // Beam
        15,              // AoE
        15               // Ice
    };

    TowerScript towerScript;
    TowerType activeTower;
    byte upgradeValue;

    TowerType ActiveTower
    {
        get
        {
            byte temp = 0;
            // customData wins when it has the key; otherwise the cached field is returned.
            if (placeable.customData.get<byte>("TowerType", out temp))
                activeTower = (TowerType)temp;

            return activeTower;
        }
        set
        {
            activeTower = value;
            placeable.customData.set("TowerType", (byte)activeTower);
        }
    }

    public byte UpgradeValue
    {
        get
        {
            // The cached field is the out argument, so it holds whatever get writes, even when the
            // key is absent.
            placeable.customData.get<byte>("UpgradeValue", out upgradeValue);
            return upgradeValue;
        }
        set
        {
            upgradeValue = value;
            placeable.customData.set("UpgradeValue", upgradeValue);
        }
    }


    Animation constructionFX = new Animation( new AnimationSheet("Dortario_TowerMakeFx", 64, 64, "Objects"), 0.11f, new int[]{0,1,2,3,4,5}, false );
    /// <summary>
    /// BuildTower sets this to one second, and OnLastDraw shows the construction effect until it
    /// expires.
    /// </summary>
    Timer constructionTimer = new Timer(1.0d);

    public override void OnInit()
    {
    }

    public bool HasTower()
    {
        return ActiveTower != TowerType.None;
    }

    public override void OnPostLoad()
    {
        if (ActiveTower != TowerType.None)
            BuildTower(ActiveTower);
    }

    public override void OnPlayerExit(PlayerEntity player)
    {
        UIManager.SendPlaceableMessage(placeable, PlaceableHostageScript.UI_CLEAR );
    }

    public override void OnActivate(PlayerEntity activator)
    {
        if (!activator.occupyingPlaceables.Contains(placeable))
            return;

        if (activator == EGame.i.getLocalPlayer())
        {
            if (ActiveTower == TowerType.None)
            {
                // An empty spot shows the build cost, which is 0 for slot 0, while a built tower
                // shows its upgrade cost.
                UIManager.SendPlaceableMessage(placeable, PlaceableHostageScript.UI_STATUS, ActiveTower.ToString(), UpgradeValue, towerCost[(int)ActiveTower]);
            }
            else
            {
                UIManager.SendPlaceableMessage(placeable, PlaceableHostageScript.UI_STATUS, ActiveTower.ToString(), UpgradeValue, upgradeCost[(int)ActiveTower]);
            }
        }
    }

    public override void OnGUIMessage(string message)
    {
        if ( message.StartsWith("BUILD"))
        {
            // A "BUILD_<name>" message is split on '_' and the name is parsed case-insensitively
            // into a TowerType. Enum.Parse throws for a name it does not know.
            string towerTypeValue = message.Split('_')[1];
            TowerType newTower = (TowerType)Enum.Parse(typeof(TowerType), towerTypeValue, true);

            // Charges are taken before building. When RemoveCharge returns false, nothing is built
            // and a warning banner is shown instead.
            bool valid = EGame.i.getLocalPlayer().Container.inventory.RemoveCharge("Charge_Component", towerCost[(int)newTower]);

            if (valid)
            {
                this.BuildTower(newTower);
                if (gc.net.IsClient)
                {
                    NetOutgoingMessage msg = gc.net.CreateMessage();
                    msg.Write((byte)TowerPacket.Build);
                    msg.Write((byte)newTower);
                    // Only a client sends the change on. The packet carries the id byte and then
                    // the tower type byte, which OnReceiveMessage reads back in that order.
                    this.placeable.SendMessage(msg, true);
                }
            }
            else
            {
                BannerTextUIAPI.AddWarningBannerText("You don't have enough Microchips!");
            }
        }
        else
        {
            switch (message)
            {
                case "DESTROY":
                    if (ActiveTower != TowerType.None)
                    {
                        DestroyTower();

                        if (gc.net.IsClient)
                        {
                            NetOutgoingMessage msg = gc.net.CreateMessage();
                            msg.Write((byte)TowerPacket.Destroy);
                            this.placeable.SendMessage(msg, true);
                        }
                    }
                    break;

                case "UPGRADE":
                    // CanUpgrade is checked before any charge is removed, so nothing is spent at
                    // the top level.
                    if (ActiveTower != TowerType.None && CanUpgrade())
                    {
                        bool valid = EGame.i.getLocalPlayer().Container.inventory.RemoveCharge("Charge_Component", upgradeCost[(int)ActiveTower]);

                        if (valid)
                        {
                            this.Upgrade(this);

                            if (gc.net.IsClient)
                            {
                                NetOutgoingMessage msg = gc.net.CreateMessage();
                                msg.Write((byte)TowerPacket.Upgrade);
                                // The new absolute level is sent, so the receiver assigns it
                                // rather than adding one.
                                msg.Write(UpgradeValue);
                                this.placeable.SendMessage(msg, true);
                            }
                        }
                        else
                        {
                            BannerTextUIAPI.AddWarningBannerText("You don't have enough Microchips!");
                        }
                    }
                    break;
            }
        }
    }

    // From client to host, or host to client
    // Warning - do not alter netmessage except for reading, so it can be passed elsewhere
    public override void OnReceiveMessage(NetIncomingMessage msg)
    {
        // The first byte is the TowerPacket id, and each case reads only the bytes its sender
        // wrote after it.
        TowerPacket packet = (TowerPacket)msg.ReadByte();

        switch (packet)
        {
            case TowerPacket.Build:
                {
                    TowerType newTower = (TowerType)msg.ReadByte();
                    this.BuildTower(newTower);
                }
                break;

            case TowerPacket.Destroy:
                {
                    this.DestroyTower();
                }
                break;

            case TowerPacket.Upgrade:
                {
                    // The received level is stored and passed straight to the tower script,
                    // without going through CanUpgrade or refreshing the UI.
                    UpgradeValue = msg.ReadByte();
                    if (towerScript != null)
                        towerScript.OnUpgraded(this, UpgradeValue);
                }
                break;

            case TowerPacket.TowerMessage:
                {
                    if (towerScript != null)
                        towerScript.OnMessage(this, msg);
                }
                break;
        }
    }

    // Called by tower-scripts, to send a message from host to client or client to host
    public void SendTowerMessage(NetOutgoingMessage msg, bool replicated=false)
    {
        NetOutgoingMessage hpMsg = gc.net.CreateMessage();
        // Prefixing the TowerMessage id lets the receiving hardpoint's OnReceiveMessage route the
        // rest of the message to its tower script's OnMessage.
        hpMsg.Write((byte)TowerPacket.TowerMessage);
        hpMsg.Write(msg);
        this.placeable.SendMessage(hpMsg, replicated);
    }

    private void DestroyTower()
    {
        // The script is told before its reference is dropped, and the setters then store None and
        // level 0 in customData.
        if (towerScript != null)
            towerScript.OnDestroy(this);

        towerScript = null;
        ActiveTower = TowerType.None;
        UpgradeValue = 0;

        // With no tower, index 0 gives a cost of 0, and the placeable's own sprite is shown again.
        UIManager.SendPlaceableMessage(placeable, PlaceableHostageScript.UI_CREATED, ActiveTower.ToString(), 0, towerCost[(int)ActiveTower]);
        placeable.currentAnimation.alpha = 1.0f;
    }

    private void BuildTower(TowerType tower)
    {
        constructionTimer.set(1);
        Type towerType = towerScripts[(int)tower];
        // The TowerScript subclass is looked up by type index and built through its parameterless
        // constructor.
        towerScript = (TowerScript)Activator.CreateInstance(towerType);
        ActiveTower = tower;

        if (towerScript != null)
            towerScript.OnCreated(this);

        UIManager.SendPlaceableMessage(placeable, PlaceableHostageScript.UI_CREATED, tower.ToString(), 0, upgradeCost[(int)ActiveTower]);
        // The placeable's own sprite is hidden while a tower stands. The upgrade level is left as
        // it was.
        placeable.currentAnimation.alpha = 0.0f;
    }

    public override void OnDraw()
    {
        if (towerScript != null)
            towerScript.Draw(this);
    }

    public override void OnLastDraw()
    {
        if (!constructionTimer.expired())
        {
            constructionFX.draw(placeable.GetPosition().x, placeable.GetPosition().y + 0.1f, Color.white);
        }
    }

    public override void OnUpdate()
    {
        // The construction effect is advanced on every update, even while it is not being drawn.
        constructionFX.update();
        if (towerScript != null)
            towerScript.OnUpdate(this);
    }

    bool CanUpgrade()
    {
        if (ActiveTower == TowerType.None)
            return false;

        // Levels run from 0 to 2, so a tower takes at most two upgrades. For example, from level 1
        // Upgrade raises it to 2, and after that further calls do nothing.
        if (UpgradeValue == 2)
            return false;

        return true;
    }

    public void Upgrade(TowerHardpoint hardpoint)
    {
        if (!CanUpgrade())
            return;

        UpgradeValue += 1;
        if (towerScript != null)
            towerScript.OnUpgraded(hardpoint, UpgradeValue);

        UIManager.SendPlaceableMessage(placeable, PlaceableHostageScript.UI_CREATED, ActiveTower.ToString(), UpgradeValue, upgradeCost[(int)ActiveTower]);
    }

    public override void OnVisibleUpdate()
    {
        if (towerScript != null)
            towerScript.OnVisualUpdate(this);
    }
}
