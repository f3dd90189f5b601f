/*
 * Placeable turret that steps through searching, acquiring and firing states, each step run by a
 * delayed update on the placeable layer. Non-clients pick targets and advance the state, and the
 * server broadcasts each step (PRIMEBEAM, FIREBEAM, FINDTARGET, SYNCTARGET), which
 * OnReceiveMessage replays on clients to match state and sounds. While firing, each update checks
 * line of sight and range, then damages the target or, for a non-recoverable turret, kills it, and
 * sets DrawBeam so OnDraw shows the laser. ResetBeam is the shared way back to searching: it stops
 * the charge sound, clears the target and schedules the next search.
 */
using System.Collections.Generic;
using UnityEngine;

[FactoryAttribute("Placeables", "BeamTurret")]
public class BeamTurret : PlaceableScript
{
    private Entity MyTarget = null;
    private IAggroTarget MyAggroTarget = null;

    private AnimationEffect ChargeEffect = null;

    private AnimationEffect BeamStart = null;

    private Animation BeamWarmUp = null;

    private bool EffectDone = true;

    public BeamTurret()
    {
    }
    /// <summary>
    /// Delay handed to DelayUpdate while searching and after a reset; damageDelay spaces the firing
    /// updates.
    /// </summary>
    private float targetDelay = 3.0f;
    private float damageDelay = 1.0f;
    private Vector2 bufferVector = Vector2.zero;

    private float ChargeDelayTime = 3;
    private float myFireTime = 5;
    private float FindTargetTime = 5;
    private float damagePerSecondTime = 1.5f;

    /// <summary>
    /// Search radius; when firing, the target's larger size dimension is added on top.
    /// </summary>
    private float turrentRange = 15;
    /// <summary>
    /// Damage applied on each firing update.
    /// </summary>
    private int myDamagePerSecond = 20;

    private bool DrawBeam = false;

    private Vector2 beamStartLocation = Vector2.zero;

    /// <summary>
    /// Filled by getEntitiesInRange; FindTarget takes the first creature in it with a clear line,
    /// not the nearest one.
    /// </summary>
    private Entity [] nearEntities = new Entity[32];
    private Timer FindTargetDelay = new Timer(0);
    private Timer ChargeDelay = new Timer(0);
    private Timer FireTime = new Timer(0);
    private Timer DamagePerSecond = new Timer(0);

    private SoundInstance ChargeFire = null;

    private Timer StateCheck = new Timer(2);

    private Laser laser;

    private Timer homeBaseTimer = new Timer(5);
    private CommandCenter homeBase;

    private enum BeamTurretState { FindingTarget, AquiredTarget, Firing }
    BeamTurretState currentState = BeamTurretState.FindingTarget;

    public override void OnInit()
    {
        placeable.currentAnimation = placeable.animations["Off_Red"];

        // Non-recoverable turrets start with the Unpowered animation, others with Off_Red.
        if (placeable.data.recoverable == false)
            placeable.currentAnimation = placeable.animations["Unpowered"];

        // The first update is staggered by the hash of the first occupied cell modulo 8, so a hash
        // of 21 gives a delay of 5.
        placeable.world.placeableLayer.DelayUpdate(placeable, (placeable.area[0].GetHash()) % 8);
        // Line-of-sight rays start half a unit right of and above the middle.
        beamStartLocation = placeable.Middle;
        beamStartLocation.x += 0.5f;
        beamStartLocation.y += 0.5f;


        // The laser is added once; OnPlaced also adds it if it is still missing.
        if(laser == null)
        {
            laser = placeable.world.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>("EcoTowerLaser_01"));
        }
    }

    /// <summary>
    /// Non-recoverable turrets count as always powered; others ask the placeable.
    /// </summary>
    bool Powered()
    {
        if (placeable.data.recoverable == false)
            return true;

        return placeable.IsPowered();
    }

    public override void OnReceiveMessage(Lidgren.Network.NetIncomingMessage msg)
    {
        // The first byte selects the command; SYNCTARGET carries a ushort entity id after it.
        var functionName = msg.ReadByte();
        BeamTurretMsg function = (BeamTurretMsg)functionName;
        switch(function)
        {
            case BeamTurretMsg.FINDTARGET:

                // Every command stops the charge sound in play before changing state.
                if(ChargeFire != null)
                {
                    ChargeFire.Stop();
                }

                // The state is set here because ResetBeam only changes it on non-clients.
                currentState = BeamTurretState.FindingTarget;
                ResetBeam();
                break;
            case BeamTurretMsg.FIREBEAM:

                if(ChargeFire != null)
                {
                    ChargeFire.Stop();
                }

                SoundData primedSound = EGame.i.getDatabase().getTangible<SoundData>("FX_EcoTower_Audio_01");
                ChargeFire = gc.system.sound.Play(primedSound, placeable.Middle);
                // The firing sound loops until ResetBeam or another command stops it.
                ChargeFire.loop = true;

                currentState = BeamTurretState.Firing;
                break;
            case BeamTurretMsg.PRIMEBEAM:

                if(ChargeFire != null)
                {
                    ChargeFire.Stop();
                }

                primedSound = EGame.i.getDatabase().getTangible<SoundData>("FX_EcoTower_Audio_Charge_01");
                ChargeFire = gc.system.sound.Play(primedSound, placeable.Middle);

                currentState = BeamTurretState.AquiredTarget;
                break;
            case BeamTurretMsg.SYNCTARGET:

                ushort entityID = msg.ReadUInt16();

                // Id 0 means no target, matching the 0 that FindTarget writes for a target without
                // a network identity.
                if(entityID == 0)
                {
                    MyAggroTarget = null;
                    MyTarget = null;
                    currentState = BeamTurretState.FindingTarget;
                }
                else
                {
                    // A subject that is not an IAggroTarget leaves both fields null through the as
                    // casts.
                    MyAggroTarget = gc.net.GetNetworkSubject(entityID) as IAggroTarget;
                    MyTarget = MyAggroTarget as Entity;
                    currentState = BeamTurretState.AquiredTarget;
                }

                break;
        }
    }


    public override void OnVisibleUpdate()
    {
        Animation animation;
        if(currentState == BeamTurretState.Firing || currentState == BeamTurretState.AquiredTarget)
            animation = placeable.animations["On_Red_Cycle"];
        else
        {
            if (Powered())
                animation = placeable.animations["Unpowered"];
            else
                animation = placeable.animations["Off_Red"];
        }

        // currentAnimation is only replaced when the chosen animation differs.
        if(animation != placeable.currentAnimation)
        {
            placeable.currentAnimation = animation;
        }

        base.OnVisibleUpdate();
    }

    public override void OnUpdate()
    {
        // An unpowered turret parks with a 10000 delay; onPowerState(true) ends it.
        if (Powered() == false)
        {
            placeable.world.placeableLayer.DelayUpdate(placeable, 10000);
            return;
        }

        switch (currentState)
        {
            case BeamTurretState.FindingTarget:
                DrawBeam = false;

                // Only non-clients search; clients receive the target through SYNCTARGET.
                if (gc.net.IsClient == false)
                    FindTarget();
                // The next search is scheduled before the result is checked, so with no target the
                // turret tries again after targetDelay.
                placeable.world.placeableLayer.DelayUpdate(placeable, targetDelay);

                if (MyTarget == null)
                    return;

                // With a target, the charge sound plays and the state moves to AquiredTarget; the
                // server then sends PRIMEBEAM so clients do the same.
                if (gc.net.IsClient == false)
                {
                    SoundData aquiredSound = EGame.i.getDatabase().getTangible<SoundData>("FX_EcoTower_Audio_Charge_01");
                    ChargeFire = gc.system.sound.Play(aquiredSound, placeable.Middle);

                    currentState = BeamTurretState.AquiredTarget;
                }

                if(gc.net.IsServer)
                {
                    var message = gc.net.CreateMessage(NetMessageType.ReceiveData);
                    message.Write((byte)BeamTurretMsg.PRIMEBEAM);
                    placeable.SendMessage(message);
                }

                break;
            case BeamTurretState.AquiredTarget:

                DrawBeam = false;
                // See if target is still workable
                if (MyTarget == null)
                {
                    // A target lost before firing sends the turret back to searching.
                    ResetBeam();
                    return;
                }

                // The acquired state lasts one update: a non-client then starts the looping firing
                // sound and moves to Firing, and the server sends FIREBEAM.
                if (gc.net.IsClient == false)
                {
                    SoundData primedSound = EGame.i.getDatabase().getTangible<SoundData>("FX_EcoTower_Audio_01");
                    ChargeFire = gc.system.sound.Play(primedSound, placeable.Middle);
                    ChargeFire.loop = true;

                    currentState = BeamTurretState.Firing;
                }

                if (gc.net.IsServer)
                {
                    var message = gc.net.CreateMessage(NetMessageType.ReceiveData);
                    message.Write((byte)BeamTurretMsg.FIREBEAM);
                    placeable.SendMessage(message);
                }

                break;
            case BeamTurretState.Firing:

                DrawBeam = false;

                // See if target is still workable
                if (MyTarget == null || MyTarget._killed == true)
                {
                    ResetBeam();
                    return;
                }

                // Fires only with a clear line and the target's centre within range plus its
                // larger dimension; range 15 and a 2×3 target allow 18 units.
                if (validateTargetSolution() && Vector2.Distance(MyTarget.pos + MyTarget.size / 2f, placeable.Middle) <= turrentRange + Mathf.Max(MyTarget.size.x, MyTarget.size.y))
                {
                    DrawBeam = true;

                    // Non-recoverable turrets kill outright; an EoSEntity takes thermal damage
                    // through receiveDamage with true, and other entities through _receiveDamage
                    // with themselves as source.
                    if (placeable.data.recoverable == false)
                        MyTarget.kill();
                    else if (MyTarget is EoSEntity)
                        (MyTarget as EoSEntity).receiveDamage(DamageType.Thermal, myDamagePerSecond, null, DamageInfo.None, true);
                    else
                        MyTarget._receiveDamage(DamageType.Thermal, myDamagePerSecond, MyTarget);
                }
                else
                {
                    ResetBeam();
                }

                // This also replaces the targetDelay set by ResetBeam on a miss, so the next
                // update comes after damageDelay either way.
                placeable.world.placeableLayer.DelayUpdate(placeable, damageDelay);

                break;
        }
    }

    public override void onPowerState(bool powered)
    {
        // Reset delay when getting power
        if (powered)
            placeable.world.placeableLayer.ForceEndDelay(placeable);
        else // This should not normally be called, but just in case..
            placeable.world.placeableLayer.DelayUpdate(placeable, 10000);
    }

    public override void OnDraw()
    {
        if(laser != null)
        {
            if(DrawBeam && MyTarget != null)
            {
                // The laser runs from the placeable's position to the target's centre.
                laser.SetPosition(placeable.GetPosition().x, placeable.GetPosition().y, MyTarget.pos.x + MyTarget.size.x / 2f, MyTarget.pos.y + MyTarget.size.y / 2f);
                laser.SetEndHit(true);
                laser.SetVisible(true);
            }
            else
            {
                laser.SetVisible(false);
            }
        }
    }

    public override bool CanRemove(PlayerEntity remover)
    {
        // Any removal query stops the beam, even when removal is refused below.
        ResetBeam();

        // Only recoverable turrets may be removed.
        if (placeable.data.recoverable)
            return true;

        return false;
    }

    public override void OnRemoved()
    {
        if (laser != null)
        {
            Laser.Remove(laser);
        }
        base.OnRemoved();
    }

    public override void OnPlaced(PlayerEntity placer)
    {
        // Shown only to the local placer and only when the data sets a powerNodeGUID.
        if (placeable.data.powerNodeGUID != "" && placer == EGame.i.getLocalPlayer())
        {
            //Add alert that banner must be placed near charger.
            BannerTextUIAPI.AddWarningBannerText(placeable.data.name + " Requires Cobalt Charger!");
        }

        if(laser == null)
        {
            laser = placeable.world.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>("EcoTowerLaser_01"));
        }

    }

    public void FindTarget()
    {
        placeable.world.getEntitiesInRange(placeable.Middle, turrentRange, null, ref nearEntities);

        foreach (Entity ent in nearEntities)
        {
            if (ent == null)
                continue;

            if (ent.entityTypeID == (int)EntityType.Creature)
            {
                // Each creature is stored in MyTarget first because validateTargetSolution reads
                // that field; a blocked one is cleared and the scan goes on.
                MyTarget = ent as Entity;

                if (validateTargetSolution() == false)
                {
                    MyTarget = null;
                    continue;
                }

                MyAggroTarget = MyTarget as IAggroTarget;

                if(gc.net.IsServer)
                {
                    var message = gc.net.CreateMessage(NetMessageType.ReceiveData);
                    message.Write((byte)BeamTurretMsg.SYNCTARGET);

                    // Clients can only resolve the target through a network id, so anything
                    // without one is sent as 0.
                    if (MyAggroTarget != null && MyAggroTarget is INetworkSubject)
                        message.Write((MyAggroTarget as INetworkSubject).info.uniqueID);
                    else
                        message.Write((ushort)0);  //Invalid

                    placeable.SendMessage(message);
                }

                // Stops at the first creature that passes the line-of-sight check.
                return;
            }
        }
    }

    public bool validateTargetSolution()
    {
        // The ray goes from beamStartLocation to the target's pos, not its centre, with a length
        // equal to their distance.
        Vector2 direction = (MyTarget.pos - beamStartLocation).normalized;
        float distance = Vector2.Distance(MyTarget.pos, beamStartLocation);

        bufferVector = direction * distance;

        float x;
        Point pt;

        // The result is true only when the collision map reports no hit on that ray.
        bool hit = placeable.world.collisionMap.raycastCollision(beamStartLocation.x, beamStartLocation.y, bufferVector.x, bufferVector.y, out x, out pt);

        if (hit == false)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Runs on both sides: it always stops the sound, clears the targets and delays the next
    /// update, but only non-clients change state and only the server sends FINDTARGET.
    /// </summary>
    public void ResetBeam()
    {
        if (ChargeFire != null)
            ChargeFire.Stop();
        
        ChargeFire = null;

        placeable.world.placeableLayer.DelayUpdate(placeable, targetDelay);

        MyTarget = null;
        MyAggroTarget = null;

        if(gc.net.IsClient == false)
        {
            currentState = BeamTurretState.FindingTarget;
        }

        if (gc.net.IsServer)
        {
            var message = gc.net.CreateMessage(NetMessageType.ReceiveData);
            message.Write((byte)BeamTurretMsg.FINDTARGET);
            placeable.SendMessage(message);
        }
    }
}
