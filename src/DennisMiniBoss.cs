/*
 * A boss creature whose server-side behaviour cycles between three singleton states: a standing
 * sweep beam, hopping jumps that lob mortar shells, and a roar that shields nearby players and
 * summons allies. The states drive the boss through its public timers. beamTimer ends each phase,
 * beamDamageTimer paces beam ticks or mortar shots, and roarTimer gates and paces the roar. draw
 * runs on every peer and shows the laser only while the beam state is current. Clients run chat
 * and drawing but skip the state machine and the despawn check.
 */
using System;
using UnityEngine;

[Factory("Creatures", "DennisMiniBoss")]
public class DennisMiniBoss : BaseCreature
{
    public ProjectileData pData;
    public Timer beamTimer = new Timer(1.8);
    public Timer jumpBuffer = new Timer(1.5);
    public Timer roarTimer = new Timer(1);
    public Timer beamDamageTimer = new Timer(0.25);
    public float maxBeamRange = 12;

    Vector2 beamOffset = new Vector2(3.2f, 1.7f);
    public float beamLength = 15;
    public CreatureData spawnedAllies;
    public int allyCount;
    public int maxAllies = 3;
    public float jumpPower;
    public float jumpForward;

    Laser laser;

    public override void BaseCreature_OnInit()
    {
        // Only the server enters the state machine. Clients rely on the server for behaviour and
        // only run chat and drawing.
        targetFactionID = 1;
        beamTimer.set(rand.Range(1, 3));
        scriptedEntity.nearEntityRange = 0.01f;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.gravityFactor = 1;
        scriptedEntity.maxVel = new Vector2(8, 20);
        SetAnimation("Idle");
        UpdateDirection(rand.NextDouble() > 0.5 ? 1 : -1);
        faceMostHated = true;
        pData = EGame.i.getDatabase().getTangible<ProjectileData>("DennisMiniBossProjectile");
        spawnedAllies = EGame.i.getDatabase().getTangible<CreatureData>("DennisSlammer");
        laser = scriptedEntity.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>("DennisMiniBossLaser"));

        if (!gc.net.IsClient)
            FSM.ChangeState(DennisMiniBossBeam.i);
    }
    
    Timer chatTimer = new Timer(7);
    int chatIndex = 0;
    public override void BaseCreature_Update()
    {
        DoChat();
        if (gc.net.IsClient)
            return;

        // The boss is tied to the predefined event at its spawn tile. Once that event has moved
        // past stage 0, the server removes the boss.
        PredefinedEvent predefinedEvent = scriptedEntity.EOSWorld.predefinedEventManager.GetPredefinedEvent((int)spawnPosition.x, (int)spawnPosition.y);
        if (predefinedEvent != null && predefinedEvent.GetStageIndex() > 0) {
            scriptedEntity.kill();
        }
    }

    public override void BaseCreature_OnStandingStateChange(bool newStandingState)
    {
        // Plays the step sound only on the transition to standing, so each landing makes one
        // sound.
        if (newStandingState) {
            PlaySound("DennisMiniBossStep", true);
        }
    }

    public override void BaseCreature_onKill()
    {
        // Releases the laser taken from the world's laser manager in OnInit so it does not outlive
        // the boss.
        if (laser != null)
            Laser.Remove(laser);
    }

    /// <summary>
    /// Lobs a shell up and toward the facing side. Nothing is fired when there is no hated target.
    /// </summary>
    public void MortarFire()
    {
        if (MostHated == null)
            return;

        Vector2 firePos = scriptedEntity.pos;
        firePos.y -= 2;
        Quaternion quaternion;
        // The game's y axis points down, since jumps use negative vel.y. With flipX, (1,0) rotated
        // by -angle gives (cos a, -sin a), which is right and upward. Without flipX, (-1,0)
        // rotated by +angle gives (-cos a, -sin a), which is left and upward.
        float angle = rand.Range(50, 90);
        if (scriptedEntity.currentAnim.flipX)
            quaternion = Quaternion.Euler(0, 0, -angle);
        else
            quaternion = Quaternion.Euler(0, 0, angle);

        Vector2 dir = new Vector2(scriptedEntity.currentAnim.flipX ? 1 : -1, 0);
        dir = quaternion * dir;

        // Launch speed grows with distance to the target. For example, a random term of 0 at 10
        // units gives 8 + 0 + 12 = 20.
        ProjectileConfig projConfig = new ProjectileConfig
        {
            position = firePos,
            muzzleForward = dir.normalized,
            fireSpeed = 8 + rand.Next(-2, 3) + 1.2f * Vector2.Distance(MostHated.GetPosition(), scriptedEntity.pos),
            maxLifeTime = 4,
            brightness = .23f,
            lightRadius = 5,
            AoEDamage = Mathf.RoundToInt(CreatureData.attackDamage / 2),
        };
        FireProjectile(pData, projConfig);
    }

    /// <summary>
    /// Casts one beam ray and applies 25 thermal damage to each player it hits. The beam state
    /// calls this on every beamDamageTimer tick.
    /// </summary>
    public void BeamDamage()
    {
        Vector2 beamStart = scriptedEntity.pos;
        Vector2 beamEnd = scriptedEntity.pos;
        if (scriptedEntity.currentAnim.flipX)
        {
            beamStart.x += beamOffset.x;
            beamEnd.x = beamLength;
        }
        else
        {
            // Subtracting (3.2 - 4) moves the start 0.8 to the right of pos when not flipped.
            beamStart.x -= beamOffset.x - 4;
            beamEnd.x = -beamLength;
        }
        beamStart.y += beamOffset.y;
        // The vertical term sweeps with the timer ratio. It is -8 at a ratio of 0 or 1 and 0 at
        // 0.5.
        beamEnd.y = Mathf.Abs(.5f - beamTimer.ratio()) * -16;

        const int maxEntityHit = 25;
        Entity[] hitEntities = new Entity[maxEntityHit];
        scriptedEntity.currentWorld.raycastEntities(beamStart.x, beamStart.y, beamEnd.x, beamEnd.y, null, ref hitEntities);
        // Hit slots are read from the front, and the scan stops at the first empty slot.
        for (int i = 0; i < hitEntities.Length; i++)
        {
            if (hitEntities[i] != null)
            {
                if (hitEntities[i].entityTypeID == (int)EntityType.Player)
                    ((PlayerEntity)hitEntities[i]).receiveDamage(DamageType.Thermal, 25, scriptedEntity);
            }
            else
                break;
        }
    }

    /// <summary>
    /// Runs on every peer and repositions the laser each frame from the current facing and the
    /// beamTimer sweep.
    /// </summary>
    public override void draw()
    {
        base.draw();
        if (FSM.CurrentState == DennisMiniBossBeam.i)
        {
            Vector2 beamStart = scriptedEntity.pos;
            Vector2 beamEnd = scriptedEntity.pos;
            if (scriptedEntity.currentAnim.flipX)
            {
                beamStart.x += beamOffset.x;
                // When flipped, the end lies beamOffset.x + beamLength to the right. For example,
                // pos.x 0 gives a start at 3.2 and an end at 18.2.
                beamEnd.x += beamOffset.x + beamLength;
            }
            else
            {
                beamStart.x -= beamOffset.x - 4;
                beamEnd.x -= beamOffset.x + beamLength;
            }
            beamStart.y += beamOffset.y;
            beamEnd.y += beamOffset.y;
            beamEnd.y += Mathf.Abs(.5f - beamTimer.ratio()) * -16;

            if (laser != null)
            {
                laser.SetPosition(beamStart.x, beamStart.y, beamEnd.x, beamEnd.y);
                laser.SetEndHit(true);
                laser.SetVisible(true);
            }
        } else
        {
            if (laser != null)
            {
                laser.SetVisible(false);
            }
        }
    }

    /// <summary>
    /// Attached in DennisMiniBossRoar to each summoned ally. A kill frees one ally slot, and the
    /// count never drops below zero.
    /// </summary>
    public bool dennis_onEntityEvent(Entity entity, EntityEvent evt, object parameter)
    {
        if (gc.net.IsClient)
            return true;

        if (allyCount > 0)
        {
            if (evt == EntityEvent.kill)
                allyCount--;
        }

        return true;
    }

    /// <summary>
    /// Every 7 timer units this advances chatIndex through 1 to 6 and then wraps back to 1. Because
    /// chatIndex starts at 0, the first line spoken is case 1.
    /// </summary>
    private void DoChat()
    {
        if (chatTimer.expired())
        {
            chatTimer.reset();
            chatIndex++;
            if (chatIndex > 6)
            {
                chatIndex = 1;
            }

            switch (chatIndex)
            {
                case 1:
                    scriptedEntity.Chat.Speak("JFOINA(FUIJFB!FO@$!!!");
                    break;
                case 2:
                    scriptedEntity.Chat.Speak("IM EATING HamponTuhjvpAIBF--IVOB!!");
                    break;
                case 3:
                    scriptedEntity.Chat.Speak("JFOINA(FUIJFB!FO@$!!!");
                    break;
                case 4:
                    scriptedEntity.Chat.Speak("I NUHVUbfjhh!$ HJ HMINE!!");
                    break;
                case 5:
                    scriptedEntity.Chat.Speak("JFOINA(FUIJFB!FO@$!!!");
                    break;
                case 6:
                    scriptedEntity.Chat.Speak("DRINKS URINE THROUGH LED--SCBJGHBJHGB!!");
                    break;
            }
        }
    }
}

/// <summary>
/// Standing beam phase. The boss is held in place horizontally, and the beam damages players every
/// 0.25 units until beamTimer runs out.
/// </summary>
public class DennisMiniBossBeam : FState<BaseCreature>
{
    public static DennisMiniBossBeam i = new DennisMiniBossBeam();

    public void doEnter(FSM<BaseCreature> fsm, DennisMiniBoss entity)
    {
        entity.scriptedEntity.vel = Vector2.zero;
        entity.scriptedEntity.accel = Vector2.zero;
        // A horizontal cap of zero stops walking, while a vertical cap of 20 still lets the boss
        // fall.
        entity.scriptedEntity.maxVel = new Vector2(0, 20);
        entity.SetAnimation("Idle");
        entity.beamTimer.set(BaseCreature.rand.Range(3, 7));
        entity.beamDamageTimer.set(0.25);
    }
    public void doExecute(FSM<BaseCreature> fsm, DennisMiniBoss entity)
    {
        // The phase also ends early when no hated target remains. The roar is preferred whenever
        // its cooldown has expired. roarTimer starts at 1, so early phase ends usually lead to a
        // roar.
        if (entity.beamTimer.expired() || entity.MostHated == null)
        {
            if (entity.roarTimer.expired())
                fsm.ChangeState(DennisMiniBossRoar.i);
            else
                fsm.ChangeState(DennisMiniBossJump.i);
            return;
        }

        if (entity.beamDamageTimer.expired())
        {
            entity.beamDamageTimer.reset();
            entity.BeamDamage();
        }
    }
}

/// <summary>
/// Hopping phase. The boss launches, fires mortar shots while airborne, and on landing chooses to
/// roar, hop again or beam.
/// </summary>
public class DennisMiniBossJump : FState<BaseCreature>
{
    public static DennisMiniBossJump i = new DennisMiniBossJump();

    public void doEnter(FSM<BaseCreature> fsm, DennisMiniBoss entity)
    {
        JumpStuff(entity);
    }
    public void doExecute(FSM<BaseCreature> fsm, DennisMiniBoss entity)
    {
        // JumpStuff sets beamTimer to 0.5. That keeps the landing check from firing while the boss
        // is still standing on the launch frame.
        if (entity.scriptedEntity.standing && entity.beamTimer.expired())
        {
            entity.SetAnimation("Idle");
            entity.scriptedEntity.vel = Vector2.zero;
            entity.scriptedEntity.accel = Vector2.zero;
            entity.scriptedEntity.maxVel = new Vector2(0, 20);

            if (entity.roarTimer.expired())
                fsm.ChangeState(DennisMiniBossRoar.i);
            else if (BaseCreature.rand.Next(0, 100) < 50)
                JumpStuff(entity);
            else
                fsm.ChangeState(DennisMiniBossBeam.i);
        } else
        {
            // In this state beamDamageTimer, set to 0.5 in JumpStuff, is the mortar firing
            // interval.
            if (entity.beamDamageTimer.expired())
            {
                entity.beamDamageTimer.reset();
                entity.MortarFire();
            }
        }
    }

    private void JumpStuff(DennisMiniBoss entity)
    {
        entity.SetAnimation("Jump");
        entity.PlaySound("DennisMiniBossJump", true);
        entity.beamTimer.set(0.5);
        entity.beamDamageTimer.set(0.5);
        entity.scriptedEntity.maxVel.x = 10;
        entity.scriptedEntity.maxVel.y = 50;
        // A negative vel.y launches upward at a random speed between 20 and 50.
        entity.scriptedEntity.vel.y = -BaseCreature.rand.Range(20, 50);
        if (entity.MostHated == null)
        {
            entity.scriptedEntity.accel.x = BaseCreature.rand.Range(-50, 50);
        } else
        {
            // The horizontal push points toward the target, and its sign flips when the target is
            // to the left. Without a target, the push is random in either direction.
            entity.scriptedEntity.accel.x = BaseCreature.rand.Range(5, 20);
            if (entity.scriptedEntity.pos.x > entity.MostHated.GetPosition().x)
                entity.scriptedEntity.accel.x *= -1;
        }
    }
}

/// <summary>
/// Roar phase. The boss shields players within 80 units and spawns allies up to maxAllies, with
/// spawns spread across a 3.5 unit window.
/// </summary>
public class DennisMiniBossRoar : FState<BaseCreature>
{
    public static DennisMiniBossRoar i = new DennisMiniBossRoar();

    public void doEnter(FSM<BaseCreature> fsm, DennisMiniBoss entity)
    {
        entity.SetAnimation("Roar");

        if (entity.spawnedAllies != null)
        {
            if (entity.allyCount < entity.maxAllies)
            {
                int remainingAlly = entity.maxAllies - entity.allyCount;

                // Spreads the missing allies over the 3.5 window. For example, with 1 of 3
                // present, remaining is 2, so the interval is 1.745 and spawns land at about 1.745
                // and 3.49, just before beamTimer expires.
                entity.roarTimer.set(3.49f / remainingAlly);
                entity.beamTimer.set(3.5);
            }
            else
            {
                // With the ally cap already reached, the roar cooldown restarts and the state
                // switches to jumping. The shield pass below still runs.
                entity.roarTimer.set(BaseCreature.rand.Range(5, 15));
                fsm.ChangeState(DennisMiniBossJump.i);
            }
        }

        Entity[] retrievedEntities = new Entity[25];
        // The loop runs over the returned count rather than the array length.
        var elen = entity.scriptedEntity.currentWorld.getEntitiesInRange(entity.scriptedEntity.pos, 80, null, ref retrievedEntities);
        for (int i = 0; i < elen; i++)
        {
            if (retrievedEntities[i].entityTypeID == (int)EntityType.Player)
            {
                ((PlayerEntity)retrievedEntities[i]).ApplyEffect("DennisInsultShield", entity.scriptedEntity);
            }
        }
    }
    public void doExecute(FSM<BaseCreature> fsm, DennisMiniBoss entity)
    {
        if (entity.roarTimer.expired())
        {
            entity.roarTimer.reset();

            Vector2 _pos = entity.scriptedEntity.pos;
            // The spawn point is a random horizontal offset from the boss, 2 units above it.
            // GetValidSpawn may adjust _pos by reference before the factory uses it.
            _pos.x += BaseCreature.rand.Next(-20, 20);
            _pos.y -= 2;

            if (entity.scriptedEntity.EOSWorld.GetValidSpawn(ref _pos, entity.spawnedAllies.size, false))
            {
                var _creaty = EGame.i.getCreatureFactory().Create(entity.spawnedAllies, entity.scriptedEntity.currentWorld, _pos.x, _pos.y);
                if (_creaty != null)
                {
                    // allyCount only rises once the factory returns a creature. The subscribed
                    // handler lowers it again when that ally is killed.
                    entity.allyCount++;
                    _creaty.onEntityEvent += entity.dennis_onEntityEvent;
                }
            }
        }

        if (entity.beamTimer.expired())
        {
            // When the roar window closes, roarTimer is reused as a 5 to 15 cooldown before the
            // next roar.
            entity.roarTimer.set(BaseCreature.rand.Range(5, 15));
            if (BaseCreature.rand.Next(0, 100) < 50)
                fsm.ChangeState(DennisMiniBossJump.i);
            else
                fsm.ChangeState(DennisMiniBossBeam.i);
        }
    }
}
