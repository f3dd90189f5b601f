/*
 * Drives a mining beam tool that the owner aims from its muzzle to heat-damage terrain tiles in
 * either the foreground or the background layer. OnDraw raycasts along the muzzle direction and
 * stores where the beam ends, whether it found a tile it can dig, and which tile. ControlLaser,
 * called at the start of OnUpdate, turns that result into the current target tile and its
 * per-terrain dig speed. The rest of OnUpdate turns elapsed time into whole points of tile damage,
 * awards science XP and runs the looping sounds. The layer toggles on reload and is kept in step
 * across the network with a one-boolean message. OnEquip must run first, because it fetches the
 * tool data, lasers and light beam the other methods use; OnUnequip and OnExit release them.
 */
using System;

using System.Collections.Generic;

using Lidgren.Network;

using UnityEngine;

/// <summary>
/// Every tuning value (beam length, per-terrain speeds, pattern, sound names) comes from the
/// ToolPickData that OnEquip casts this.data to, so the tool's data entry must be a ToolPickData or
/// that explicit cast throws.
/// </summary>
[Factory("Tools", "ToolPick")]
public class ToolPick : Tool
{
    /// <summary>
    /// Beam shown in foreground mode while the trigger is up; OnDraw never makes more than one of
    /// the four lasers visible at a time.
    /// </summary>
    private Laser fgLaserOff;

    private Laser bgLaserOff;

    /// <summary>
    /// The two firing beams exist only when data.laserFX is non-empty; when they are null, no beam
    /// is drawn while the trigger is held.
    /// </summary>
    private Laser fgLaserOn;

    private Laser bgLaserOn;

    /// <summary>
    /// In OnUpdate crushSound and steamSound are started together at the target tile and stopped
    /// together, so the code tests only crushSound before touching both.
    /// </summary>
    private SoundInstance crushSound;

    /// <summary>
    /// Looping sound at the owner's position while the trigger is held, whether or not a tile is
    /// being hit.
    /// </summary>
    private SoundInstance deepSound;

    private SoundInstance steamSound;

    /// <summary>
    /// One-shot sound played on the frame the trigger is released.
    /// </summary>
    private SoundInstance endSound;

    private SoundData _soundData;

    /// <summary>
    /// Trigger state from the previous OnUpdate, used to detect the release edge so endSound plays
    /// once per release instead of every idle frame.
    /// </summary>
    private bool wasLeftDown;

    /// <summary>
    /// True digs the foreground layer, false the background; toggled by OnReload and overwritten by
    /// OnReceiveMessage.
    /// </summary>
    private bool foregroundMode = true;

    private Entity[] myEnemies = new Entity[12];

    private float beamLength = 9f;

    private Vector2 start = Vector2.zero;

    private Vector2 end = Vector2.zero;

    /// <summary>
    /// Muzzle direction scaled by laserPickData.beamLength; OnDraw uses it as the ray vector for
    /// the full-length beam test.
    /// </summary>
    private Vector2 vec = Vector2.zero;

    /// <summary>
    /// Beam end used by the lasers and the light beam; OnDraw pulls it back one forward step from
    /// the point where the beam actually stops.
    /// </summary>
    private Vector2 visualEnd = Vector2.zero;

    /// <summary>
    /// Created in OnEquip; OnUpdate moves it to follow the muzzle for the local owner.
    /// </summary>
    private DynamicBeamLight LightBeam;

    /// <summary>
    /// Origin of the full-length ray, one muzzle-forward step behind the muzzle.
    /// </summary>
    private Vector2 castPosition = Vector2.zero;

    private EParticleEmitter MuzzleEmitter;

    private ParticleEmitterData particleData;

    /// <summary>
    /// Set by OnDraw each draw and read by ControlLaser; true only when a ray test using the
    /// current mode's predicate succeeds. In background mode a foreground blocker alone stops the
    /// beam but leaves this false.
    /// </summary>
    private bool hit;

    private bool drawTargetBeam = true;

    /// <summary>
    /// Tile reported by the last raycast in OnDraw; ControlLaser copies it into targetPoint when
    /// hit is true.
    /// </summary>
    private Point tile;

    /// <summary>
    /// Divisor in the damage rate, so a larger value digs more slowly; ControlLaser replaces it
    /// from GetDigSpeed whenever the target tile changes.
    /// </summary>
    protected float digSpeed = 5f;

    /// <summary>
    /// Distance output of OnDraw's raycasts.
    /// </summary>
    private float distance;

    /// <summary>
    /// Accumulated damage for the centre target tile; OnUpdate deals the whole part and keeps the
    /// fraction.
    /// </summary>
    private double damageRemainder;

    /// <summary>
    /// Accumulated damage for the neighbouring tiles, growing at the centre rate times
    /// patternModifier; it is reset only when the target tile changes.
    /// </summary>
    private double radiusRemainder;

    /// <summary>
    /// Value of gc.system.Time at the previous OnUpdate that got past the local-player check; it is
    /// refreshed while idle as well as while digging.
    /// </summary>
    private double lastDigTime;

    protected ToolPickData laserPickData;

    /// <summary>
    /// Current dig target. (0,0) is the no-target marker, written by ControlLaser and OnUpdate.
    /// </summary>
    private Point targetPoint = default(Point);

    /// <summary>
    /// Tile whose remainders are currently accumulating; when targetPoint differs, both remainders
    /// restart at zero.
    /// </summary>
    private Point lastTilePoint = new Point(0, 0);

    private ParticleEmitterData tilehitParticleData;

    /// <summary>
    /// Passed to toolRenderer.SetRecoil in OnEquip.
    /// </summary>
    private float recoilRate = 0.25f;

    /// <summary>
    /// TileData entries indexed by their tileType, filled by SetupHash.
    /// </summary>
    private TileData[] terrainHash;

    /// <summary>
    /// TileData of the debris terrain, whose tileParticle OnUpdate spawns at the target.
    /// </summary>
    private TileData tiledata;

    /// <summary>
    /// Configures the renderer from data, loads the cutting particle data and laser entries, and
    /// seeds start, vec and castPosition from the muzzle so they hold values before the first
    /// OnDraw recomputes them.
    /// </summary>
    public override void OnEquip()
    {
        this.toolRenderer.offset = new Vector2(this.data.toolOffset.x, this.data.toolOffset.y);
        this.toolRenderer.muzzle = new Vector2(this.data.toolMuzzle.x, this.data.toolMuzzle.y);
        this.toolRenderer.pivot = new Vector2(this.data.toolPivot.x, this.data.toolPivot.y);
        this.toolRenderer.setToolPart(ToolPart.Frame, "Gameplay/Weps/Laser/" + this.data.sprite);
        this.toolRenderer.SetRecoil(0.05f, this.recoilRate);
        this.particleData = EGame.i.getDatabase().getTangible<ParticleEmitterData>("particle-laser-cutting");
        this.laserPickData = (ToolPickData)this.data;
        // Idle beams come from fixed database entries and are created in every case; only the
        // firing pair depends on data.laserFX.
        this.fgLaserOff = this.owner.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>("laser-beam-tool"));
        this.bgLaserOff = this.owner.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>("laser-beam-tool-bg"));
        if (this.data.laserFX != string.Empty)
        {
            LaserData tangible = EGame.i.getDatabase().getTangible<LaserData>(this.data.laserFX);
            this.fgLaserOn = this.owner.EOSWorld.laserManager.AddLaser(tangible);
            // The "-bg" entry is optional: when the lookup returns null, the background firing
            // beam reuses the foreground firing data.
            LaserData tangible2 = EGame.i.getDatabase().getTangible<LaserData>(this.data.laserFX + "-bg");
            if (tangible2 == null)
            {
                this.bgLaserOn = this.owner.EOSWorld.laserManager.AddLaser(tangible);
            }
            else
            {
                this.bgLaserOn = this.owner.EOSWorld.laserManager.AddLaser(tangible2);
            }
        }
        this.start = this.owner.GetMuzzlePosition();
        this.vec = this.owner.GetMuzzleForward() * this.laserPickData.beamLength;
        this.castPosition = this.start - this.owner.GetMuzzleForward();
        if (this.owner.EOSWorld != null)
        {
            // The light beam starts at the muzzle and reaches twice the beam vector; OnUpdate
            // later moves its start and end every frame.
            this.LightBeam = this.owner.EOSWorld.nLighting.CreateBeamLight(this.start, this.start + this.vec * 2f, 1.5f, 1f);
        }
    }

    /// <summary>
    /// Reads the layer flag written by OnReload. The read order (one boolean, then pad bits) must
    /// match the write order there, or every later read from the message is misaligned.
    /// </summary>
    public override void OnReceiveMessage(NetIncomingMessage msg)
    {
        this.foregroundMode = msg.ReadBoolean();
        msg.ReadPadBits();
    }

    /// <summary>
    /// Toggles the layer, but only for the local owner and only inside a world. A client also sends
    /// the new value so other copies follow through OnReceiveMessage. The switch sound plays
    /// whenever the toggle happens.
    /// </summary>
    public override void OnReload()
    {
        if (this.owner.EOSWorld == null)
        {
            return;
        }
        if (EGame.i.getLocalPlayer() != this.owner)
        {
            return;
        }
        this.foregroundMode = !this.foregroundMode;
        // Only a client sends the message; otherwise the toggle stays local to this method.
        if (gc.net.IsClient)
        {
            NetOutgoingMessage netOutgoingMessage = gc.net.CreateMessage(0);
            netOutgoingMessage.Write(this.foregroundMode);
            netOutgoingMessage.WritePadBits();
            this.SendMessage(netOutgoingMessage);
        }
        gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("toolpick-mode-switch"), this.owner.pos);
    }

    /// <summary>
    /// Per-frame dig loop. It runs nothing while there is no world or the world forbids tile
    /// removal, and it depends on hit, tile and visualEnd left by the latest OnDraw call and on
    /// targetPoint and digSpeed set by ControlLaser.
    /// </summary>
    public override void OnUpdate()
    {
        if (this.owner.EOSWorld == null)
        {
            return;
        }
        if (!this.owner.EOSWorld.allowTileRemove)
        {
            return;
        }
        // ControlLaser runs for every owner before the local-player check, so target selection and
        // the muzzle emitter update for remote owners too, while damage, XP and sounds below come
        // only from the local owner's copy.
        this.ControlLaser();
        if (EGame.i.getLocalPlayer() != this.owner)
        {
            return;
        }
        // The light follows the muzzle and ends at visualEnd as computed by the last OnDraw.
        this.LightBeam.Position = this.owner.GetMuzzlePosition();
        this.LightBeam.end = this.visualEnd;
        if (this.owner.LeftTriggerDown)
        {
            // Started lazily once per press, then only repositioned each frame below.
            if (this.deepSound == null)
            {
                this._soundData = EGame.i.getDatabase().getTangible<SoundData>(this.laserPickData.deepSound);
                this.deepSound = gc.system.sound.Play(this._soundData, this.owner.pos);
                this.deepSound.loop = true;
            }
        }
        else
        {
            if (this.deepSound != null)
            {
                this.deepSound.Stop();
                this.deepSound = null;
            }
            // wasLeftDown still holds last frame's state here, so endSound plays only on the frame
            // the trigger goes up.
            if (this.wasLeftDown)
            {
                this._soundData = EGame.i.getDatabase().getTangible<SoundData>(this.laserPickData.endSound);
                this.endSound = gc.system.sound.Play(this._soundData, this.owner.pos);
                this.endSound.loop = false;
            }
        }
        this.wasLeftDown = this.owner.LeftTriggerDown;
        // Digging needs the trigger held and a target. The test requires both coordinates of
        // targetPoint to be nonzero, matching the (0,0) marker used when nothing is targeted.
        if (this.owner.LeftTriggerDown && this.targetPoint.x != 0 && this.targetPoint.y != 0)
        {
            // Moving to another tile discards the accumulated progress, so partial damage never
            // carries from one tile to the next.
            if (this.targetPoint.x != this.lastTilePoint.x || this.targetPoint.y != this.lastTilePoint.y)
            {
                this.lastTilePoint = this.targetPoint;
                this.damageRemainder = 0.0;
                this.radiusRemainder = 0.0;
            }
            // Crush and steam loops start at the target tile on the first dig frame and are
            // repositioned to it each frame further down.
            if (this.crushSound == null)
            {
                Vector2 vector = new Vector2((float)this.targetPoint.x, (float)this.targetPoint.y);
                this._soundData = EGame.i.getDatabase().getTangible<SoundData>(this.laserPickData.crushSound);
                this.crushSound = gc.system.sound.Play(this._soundData, vector);
                this.crushSound.loop = true;
                this._soundData = EGame.i.getDatabase().getTangible<SoundData>(this.laserPickData.steamSound);
                this.steamSound = gc.system.sound.Play(this._soundData, vector);
                this.steamSound.loop = true;
            }
            // The DigRateModifier attribute is a percentage: 100 gives 1.0 and 150 gives 1.5.
            // Owners that are not players use 1.
            float digRateModifier = 1f;
            if (this.owner.entityTypeID == EntityType.Player)
            {
                digRateModifier = ((PlayerEntity)this.owner).Stats.attributes[PlayerAttribute.DigRateModifier] / 100f;
            }
            // Centre damage accrues as 100 × modifier / digSpeed per unit of time since
            // lastDigTime. Example: modifier 1, digSpeed 5 and 0.02 elapsed add 0.4 per frame;
            // after three such frames the total is 1.2, so one point is dealt and 0.2 is kept.
            this.damageRemainder += 100.0 * (double)digRateModifier / (double)this.digSpeed * (gc.system.Time - this.lastDigTime);
            // Neighbour damage accrues the same way, scaled by patternModifier; with
            // patternModifier 0.5 and the numbers above it grows by 0.2 per frame.
            this.radiusRemainder += 100.0 * (double)digRateModifier * (double)this.laserPickData.patternModifier / (double)this.digSpeed * (gc.system.Time - this.lastDigTime);
            this.lastDigTime = gc.system.Time;
            int totalScienceXP = 0;
            int tileScienceXP = 0;
            // The test is strictly greater than 1, so a total of exactly 1.0 waits another frame.
            // XP is looked up before the hit so it reflects the terrain the tile had before
            // DoDamageTile changed it, and it counts only when DoDamageTile returns true.
            if (this.damageRemainder > 1.0)
            {
                tileScienceXP = this.GetScienceXP(this.foregroundMode, this.targetPoint.x, this.targetPoint.y);
                if (this.owner.EOSWorld.DoDamageTile(this.foregroundMode, TileDamageType.Heat, true, (int)Math.Floor(this.damageRemainder), this.targetPoint.x, this.targetPoint.y, true, true))
                {
                    SteamAPI.CSteamAchievements_ProgressStat("ACH_DIG_TILE");
                    totalScienceXP += tileScienceXP;
                }
                // Keeps only the fractional part: 2.7 becomes 0.7 after 2 damage is dealt.
                this.damageRemainder -= Math.Floor(this.damageRemainder);
            }
            // Neighbours are damaged only when the centre tile can be dug in this layer and holds
            // no placeable block; when that fails, radiusRemainder is left as it is for a later
            // frame.
            if (this.radiusRemainder > 1.0 && this.owner.EOSWorld.CanDig(this.foregroundMode, this.targetPoint.x, this.targetPoint.y) && !this.owner.EOSWorld.HasPlaceableBlock(this.targetPoint.x, this.targetPoint.y))
            {
                // Pattern 1 hits the four edge neighbours and pattern 2 all eight surrounding
                // tiles; with any other value no neighbour is hit, but the whole part is still
                // removed below.
                switch (this.laserPickData.beamPattern)
                {
                    case 1:
                        for (int i = -1; i < 2; i++)
                        {
                            for (int j = -1; j < 2; j++)
                            {
                                if (i != 0 || j != 0)
                                {
                                    // Requiring i or j to be zero drops the four diagonal offsets,
                                    // leaving up, down, left and right.
                                    if (i == 0 || j == 0)
                                    {
                                        // Tiles locked by a predefined event are skipped and give
                                        // no XP.
                                        if (!this.owner.EOSWorld.IsPredefinedEventLocked(this.targetPoint.x + i, this.targetPoint.y + j))
                                        {
                                            tileScienceXP = this.GetScienceXP(this.foregroundMode, this.targetPoint.x + i, this.targetPoint.y + j);
                                            if (this.owner.EOSWorld.DoDamageTile(this.foregroundMode, TileDamageType.Heat, true, (int)Math.Floor(this.radiusRemainder), this.targetPoint.x + i, this.targetPoint.y + j, true, false))
                                            {
                                                SteamAPI.CSteamAchievements_ProgressStat("ACH_DIG_TILE");
                                                totalScienceXP += tileScienceXP;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case 2:
                        for (int k = -1; k < 2; k++)
                        {
                            for (int l = -1; l < 2; l++)
                            {
                                if (k != 0 || l != 0)
                                {
                                    if (!this.owner.EOSWorld.IsPredefinedEventLocked(this.targetPoint.x + k, this.targetPoint.y + l))
                                    {
                                        tileScienceXP = this.GetScienceXP(this.foregroundMode, this.targetPoint.x + k, this.targetPoint.y + l);
                                        if (this.owner.EOSWorld.DoDamageTile(this.foregroundMode, TileDamageType.Heat, true, (int)Math.Floor(this.radiusRemainder), this.targetPoint.x + k, this.targetPoint.y + l, true, false))
                                        {
                                            SteamAPI.CSteamAchievements_ProgressStat("ACH_DIG_TILE");
                                            totalScienceXP += tileScienceXP;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
                this.radiusRemainder -= Math.Floor(this.radiusRemainder);
            }
            // XP collected from the centre and neighbour tiles this frame is awarded in one call,
            // and only to player owners.
            if (totalScienceXP > 0 && this.owner.entityTypeID == EntityType.Player)
            {
                ((PlayerEntity)this.owner).Stats.AddScienceXP(totalScienceXP);
            }
            this.DigEmitter(new Vector2((float)this.targetPoint.x, (float)this.targetPoint.y));
            TerrainType type;
            // The terrain is read after the damage above, so the debris reflects what is left at
            // the target.
            if (this.foregroundMode)
            {
                type = this.owner.EOSWorld.GetForeground(this.targetPoint.x, this.targetPoint.y);
            }
            else
            {
                type = this.owner.EOSWorld.GetBackground(this.targetPoint.x, this.targetPoint.y);
            }
            // Sparks spawn only while the tile can still take heat damage and its terrain type has
            // a TileData entry; GetTerrainDebris returns null otherwise.
            if (this.owner.EOSWorld.CanDamageTile(this.foregroundMode, TileDamageType.Heat, this.targetPoint.x, this.targetPoint.y) && this.GetTerrainDebris(type) != null)
            {
                this.tiledata = EGame.i.getDatabase().getTangible<TileData>(this.GetTerrainDebris(type));
                this.tilehitParticleData = EGame.i.getDatabase().getTangible<ParticleEmitterData>("particle-tool-hit-sparks");
                this.owner.currentWorld.overParticleManager.SpawnParticals(1, 1f, this.tiledata.tileParticle, new Vector2((float)this.targetPoint.x, (float)this.targetPoint.y), new Vector2(2f, 2f), this.tilehitParticleData);
            }
        }
        else
        {
            // Not digging: stop the crush and steam pair, drop the centre damage, and keep
            // lastDigTime current so the next dig frame counts only its own elapsed time rather
            // than the whole idle period.
            if (this.crushSound != null)
            {
                this.crushSound.Stop();
                this.crushSound = null;
                this.steamSound.Stop();
                this.steamSound = null;
            }
            this.damageRemainder = 0.0;
            this.lastDigTime = gc.system.Time;
        }
        // Dig sounds track the target tile, which can change while the trigger stays down.
        if (this.crushSound != null)
        {
            Vector2 position = new Vector2((float)this.targetPoint.x, (float)this.targetPoint.y);
            this.crushSound.Position = position;
            this.steamSound.Position = position;
        }
        if (this.deepSound != null)
        {
            this.deepSound.Position = this.owner.pos;
        }
        // Releasing the trigger clears the target, so the next press must acquire a tile again
        // through OnDraw and ControlLaser.
        if (!this.owner.LeftTriggerDown)
        {
            this.targetPoint.x = 0;
            this.targetPoint.y = 0;
            if (this.crushSound != null)
            {
                this.crushSound.Stop();
                this.crushSound = null;
                this.steamSound.Stop();
                this.steamSound = null;
                this.deepSound.Stop();
                this.deepSound = null;
            }
        }
        // Debug.DrawRay draws only in the Unity editor views and has no effect on gameplay.
        Debug.DrawRay(this.owner.GetMuzzlePosition(), this.owner.GetMuzzleForward() * 10f, Color.blue);
    }

    private void DigEmitter(Vector2 point)
    {
    }

    /// <summary>
    /// Drops the emitter reference once the trigger is up, so the next press makes ControlLaser
    /// create a fresh emitter.
    /// </summary>
    public override void OnMouseUp()
    {
        if (!this.owner.LeftTriggerDown)
        {
            this.MuzzleEmitter = null;
        }
    }

    /// <summary>
    /// Recomputes the beam each draw and writes hit, tile, distance and visualEnd for ControlLaser
    /// and OnUpdate to read, then sets position and visibility on the four lasers.
    /// </summary>
    public override void OnDraw()
    {
        if (this.owner.EOSWorld == null)
        {
            return;
        }
        if (!this.owner.EOSWorld.allowTileRemove)
        {
            return;
        }
        this.start = this.owner.GetMuzzlePosition();
        Vector2 weaponPivot = this.owner.GetWeaponPivot();
        Vector2 muzzleForward = this.owner.GetMuzzleForward();
        this.vec = muzzleForward * this.laserPickData.beamLength;
        this.castPosition = this.start - muzzleForward;
        this.hit = false;
        float beamDistance = this.laserPickData.beamLength;
        // First test is a short ray from one forward step past the weapon pivot toward the muzzle.
        // If it finds a qualifying tile, the beam gets zero length and counts as a hit, so a tile
        // the barrel is pushed into can still be targeted.
        if (this.foregroundMode)
        {
            // Foreground mode tests with IsLaserPickBlocked; the background branch below uses
            // CanDig on the background layer.
            if (this.owner.EOSWorld.collisionMap.raycastTest((weaponPivot + muzzleForward).x, (weaponPivot + muzzleForward).y, (this.start - (weaponPivot + muzzleForward)).x, (this.start - (weaponPivot + muzzleForward)).y, this.foregroundMode, new CollisionTest(this.owner.EOSWorld.IsLaserPickBlocked), out this.distance, out this.tile))
            {
                beamDistance = 0f;
                this.hit = true;
            }
        }
        else if (this.owner.EOSWorld.collisionMap.raycastTest((weaponPivot + muzzleForward).x, (weaponPivot + muzzleForward).y, (this.start - (weaponPivot + muzzleForward)).x, (this.start - (weaponPivot + muzzleForward)).y, this.foregroundMode, new CollisionTest(this.owner.EOSWorld.CanDig), out this.distance, out this.tile))
        {
            beamDistance = 0f;
            this.hit = true;
        }
        // Second test covers the full beam from castPosition along vec, and runs only if the short
        // test found nothing.
        if (!this.hit)
        {
            if (this.foregroundMode)
            {
                // In foreground mode the beam stops at the first tile that IsLaserPickBlocked
                // accepts, and that tile becomes the hit.
                if (this.owner.EOSWorld.collisionMap.raycastTest(this.castPosition.x, this.castPosition.y, this.vec.x, this.vec.y, true, new CollisionTest(this.owner.EOSWorld.IsLaserPickBlocked), out this.distance, out this.tile))
                {
                    beamDistance = this.distance;
                    this.hit = true;
                }
            }
            else
            {
                // Background mode casts the same segment twice: once against foreground blockers
                // and once for diggable background tiles. The background tile wins only if it is
                // nearer than the blocker and at a nonzero distance. If only the blocker counts,
                // the beam stops there with hit still false, so no target is set behind it. tile
                // always ends up from the second cast.
                float blockedDistance = 0f;
                float digDistance = 0f;
                bool blockedHit = false;
                bool digHit = false;
                blockedHit = this.owner.EOSWorld.collisionMap.raycastTest(this.castPosition.x, this.castPosition.y, this.vec.x, this.vec.y, true, new CollisionTest(this.owner.EOSWorld.IsLaserPickBlocked), out blockedDistance, out this.tile);
                digHit = this.owner.EOSWorld.collisionMap.raycastTest(this.castPosition.x, this.castPosition.y, this.vec.x, this.vec.y, false, new CollisionTest(this.owner.EOSWorld.CanDig), out digDistance, out this.tile);
                if (digHit && blockedDistance > digDistance && digDistance != 0f)
                {
                    beamDistance = digDistance;
                    this.hit = true;
                }
                else if (blockedHit)
                {
                    beamDistance = blockedDistance;
                }
            }
        }
        // Example: beamDistance 4 puts visualEnd three forward steps from the muzzle; at 1 or
        // less, visualEnd stays at beamEnd.
        Vector2 beamEnd = this.start + this.owner.GetMuzzleForward() * beamDistance;
        this.visualEnd = beamEnd;
        if (beamDistance > 1f)
        {
            this.visualEnd -= this.owner.GetMuzzleForward();
        }
        // The four visibility conditions pair layer with trigger state and exclude each other, so
        // at most one laser shows; all four still get position and end-hit updates every draw.
        if (this.fgLaserOn != null)
        {
            this.fgLaserOn.SetVisible(this.foregroundMode && this.owner.LeftTriggerDown);
            this.fgLaserOn.SetPosition(this.start.x, this.start.y, this.visualEnd.x, this.visualEnd.y);
            this.fgLaserOn.SetEndHit(this.hit);
        }
        if (this.fgLaserOff != null)
        {
            this.fgLaserOff.SetVisible(this.foregroundMode && !this.owner.LeftTriggerDown);
            this.fgLaserOff.SetPosition(this.start.x, this.start.y, this.visualEnd.x, this.visualEnd.y);
            this.fgLaserOff.SetEndHit(this.hit);
        }
        if (this.bgLaserOn != null)
        {
            this.bgLaserOn.SetVisible(!this.foregroundMode && this.owner.LeftTriggerDown);
            this.bgLaserOn.SetPosition(this.start.x, this.start.y, this.visualEnd.x, this.visualEnd.y);
            this.bgLaserOn.SetEndHit(this.hit);
        }
        if (this.bgLaserOff != null)
        {
            this.bgLaserOff.SetVisible(!this.foregroundMode && !this.owner.LeftTriggerDown);
            this.bgLaserOff.SetPosition(this.start.x, this.start.y, this.visualEnd.x, this.visualEnd.y);
            this.bgLaserOff.SetEndHit(this.hit);
        }
    }

    /// <summary>
    /// Releases what OnEquip and firing created: all four lasers, the muzzle emitter, the renderer
    /// parts, the light beam and the looping sounds, nulling fields so later null checks treat them
    /// as gone.
    /// </summary>
    public override void OnUnequip()
    {
        if (this.fgLaserOn != null)
        {
            Laser.Remove(this.fgLaserOn);
        }
        if (this.bgLaserOn != null)
        {
            Laser.Remove(this.bgLaserOn);
        }
        if (this.fgLaserOff != null)
        {
            Laser.Remove(this.fgLaserOff);
        }
        if (this.bgLaserOff != null)
        {
            Laser.Remove(this.bgLaserOff);
        }
        if (this.MuzzleEmitter != null)
        {
            this.MuzzleEmitter.Enabled = false;
            this.MuzzleEmitter = null;
        }
        this.toolRenderer.clear();
        if (this.LightBeam != null)
        {
            this.LightBeam.Remove();
        }
        if (this.crushSound != null)
        {
            this.crushSound.Stop();
            this.crushSound = null;
        }
        if (this.deepSound != null)
        {
            this.deepSound.Stop();
            this.deepSound = null;
        }
        if (this.steamSound != null)
        {
            this.steamSound.Stop();
            this.steamSound = null;
        }
    }

    /// <summary>
    /// Turns the latest OnDraw result into the dig target and drives the muzzle particle emitter
    /// and recoil while the trigger is held.
    /// </summary>
    public void ControlLaser()
    {
        if (this.owner.EOSWorld == null)
        {
            return;
        }
        if (this.owner.LeftTriggerDown)
        {
            this.drawTargetBeam = false;
            if (this.owner.EOSWorld != null)
            {
                if (this.MuzzleEmitter == null)
                {
                    // One emitter per press: it is made only when the field is null, and OnMouseUp
                    // clears the field after release.
                    this.MuzzleEmitter = this.owner.EOSWorld.overParticleManager.CreateLocalEmitter(this.owner.GetMuzzlePosition(), this.particleData);
                    this.MuzzleEmitter.Enabled = true;
                }
            }
            else
            {
                this.MuzzleEmitter = null;
            }
            if (this.MuzzleEmitter != null)
            {
                // The emitter sits just past the muzzle: the forward vector shifted by +0.2 on x
                // and -0.05 on y, added to the muzzle position.
                Vector2 muzzleForward = this.owner.GetMuzzleForward();
                muzzleForward.y = this.owner.GetMuzzleForward().y - 0.05f;
                muzzleForward.x = this.owner.GetMuzzleForward().x + 0.2f;
                this.MuzzleEmitter.position = this.owner.GetMuzzlePosition() + muzzleForward;
                this.MuzzleEmitter.Update(0f);
            }
            if (this.hit)
            {
                // Recoil restarts with a random 0.15 to 0.5 duration only after the previous one
                // expires, giving uneven kicks while the beam is on a tile.
                if (this.toolRenderer.recoilTimer.expired())
                {
                    this.toolRenderer.recoilTimer.set(this.owner.random.Range(0.15f, 0.5f));
                }
                // Dig speed is looked up only when the hit tile differs from the current target,
                // so it is computed once per tile rather than every frame, from the terrain in the
                // layer matching foregroundMode.
                if (this.targetPoint.x != this.tile.x || this.targetPoint.y != this.tile.y)
                {
                    this.targetPoint.x = 0;
                    this.targetPoint.y = 0;
                    TerrainType type = TerrainType.Empty;
                    if (this.foregroundMode)
                    {
                        type = this.owner.EOSWorld.GetForeground(this.tile.x, this.tile.y);
                    }
                    else
                    {
                        type = this.owner.EOSWorld.GetBackground(this.tile.x, this.tile.y);
                    }
                    this.digSpeed = this.GetDigSpeed(this.foregroundMode, type);
                    this.targetPoint = this.tile;
                }
            }
            else
            {
                // No hit this draw clears the target, which stops damage in OnUpdate until a tile
                // is hit again.
                this.targetPoint.x = 0;
                this.targetPoint.y = 0;
            }
        }
        else
        {
            this.drawTargetBeam = true;
        }
    }

    /// <summary>
    /// Maps a terrain type to the dig-speed divisor stored in laserPickData for the chosen layer.
    /// OnUpdate divides by the result, so doubling it (5 to 10) halves the damage per frame. Types
    /// not listed return backStructural in both layers. The method is virtual, so a subclass can
    /// supply its own table.
    /// </summary>
    public virtual float GetDigSpeed(bool foregroundMode, TerrainType type)
    {
        if (foregroundMode)
        {
            switch (type)
            {
                case TerrainType.Dirt:
                    return this.laserPickData.foreDirt;
                case TerrainType.Rock:
                    return this.laserPickData.foreRock;
                case TerrainType.Mud:
                    return this.laserPickData.foreMud;
                case TerrainType.Clay:
                    return this.laserPickData.foreClay;
                case TerrainType.Aluminum:
                    return this.laserPickData.foreAluminum;
                case TerrainType.Titanium:
                    return this.laserPickData.foreTitanium;
                case TerrainType.Uranium:
                    return this.laserPickData.foreUranium;
                case TerrainType.Radium:
                    return this.laserPickData.foreRadium;
                case TerrainType.Promethium:
                    return this.laserPickData.forePromethium;
                case TerrainType.Ice:
                    return this.laserPickData.foreIce;
                case TerrainType.DarkMatter:
                    return this.laserPickData.foreDarkMatter;
                case TerrainType.Biomass:
                    return this.laserPickData.foreBiomass;
                case TerrainType.StructureDirt:
                    return this.laserPickData.foreStructDirt;
                case TerrainType.StructureClay:
                    return this.laserPickData.foreStructClay;
                case TerrainType.StructureMud:
                    return this.laserPickData.foreStructMud;
                case TerrainType.StructureRock:
                    return this.laserPickData.foreStructRock;
                case TerrainType.StructureIce:
                    return this.laserPickData.foreStructIce;
                case TerrainType.StructureAluminum:
                    return this.laserPickData.foreStructAluminum;
                case TerrainType.StructureTitanium:
                    return this.laserPickData.foreStructTitanium;
                case TerrainType.StructureUranium:
                    return this.laserPickData.foreStructUranium;
                case TerrainType.StructurePromethium:
                    return this.laserPickData.foreStructPromethium;
                case TerrainType.StructureRadium:
                    return this.laserPickData.foreStructRadium;
                case TerrainType.StructureDarkMatter:
                    return this.laserPickData.foreStructDarkMatter;
                case TerrainType.StructureBiomass:
                    return this.laserPickData.foreStructBiomass;
                case TerrainType.ArtificalAutomation:
                    return this.laserPickData.forStructArtificalAutomation;
                case TerrainType.ArtificalEgyptian:
                    return this.laserPickData.foreStructArtificalEgyptian;
                case TerrainType.ArtificalFantic:
                    return this.laserPickData.foreStructArtificalFantic;
                case TerrainType.ArtificalHeadHunter:
                    return this.laserPickData.foreStructArtificalHeadHunter;
                case TerrainType.StructureHeadHunterBamboo:
                    return this.laserPickData.foreStructHeadHunterBamboo;
                case TerrainType.StructureHeadHunterDetail:
                    return this.laserPickData.foreStructHeadHunterDetail;
                case TerrainType.StructureHeadHunterGlyph:
                    return this.laserPickData.foreStructHeadHunterGlyph;
                case TerrainType.StructureHeadHunterTech:
                    return this.laserPickData.foreStructHeadHunterTech;
                case TerrainType.StructureHeadHunterTile:
                    return this.laserPickData.foreStructHeadHunterTile;
                case TerrainType.StructureHeadHunterWindow:
                    return this.laserPickData.foreStructHeadHunterWindow;
                case TerrainType.StructurePenguinHeat:
                    return this.laserPickData.foreStructPenguinHeat;
                case TerrainType.StructurePenguinIceBlock:
                    return this.laserPickData.foreStructPenguinIceBlock;
                case TerrainType.StructurePenguinOrWhite:
                    return this.laserPickData.foreStructPenguinOrwhite;
                case TerrainType.StructurePenguinPipeline:
                    return this.laserPickData.foreStructPenguinPipeline;
                case TerrainType.StructurePenguinTech:
                    return this.laserPickData.foreStructPenguinTech;
                case TerrainType.StructurePenguinWindow:
                    return this.laserPickData.foreStructPenguinWindow;
                case TerrainType.StructureCandyCane:
                    return this.laserPickData.foreStructCandyCane;
                case TerrainType.StructureAutomotopiaCleanWhite:
                    return this.laserPickData.foreStructAutomotopiaCleanWhite;
                case TerrainType.StructureAutomotopiaCooler:
                    return this.laserPickData.foreStructAutomotopiaCooler;
                case TerrainType.StructureAutomotopiaCordWall:
                    return this.laserPickData.foreStructAutomotopiaCordWall;
                case TerrainType.StructureAutomotopiaPowerBeam:
                    return this.laserPickData.foreStructAutomotopiaPowerBeam;
                case TerrainType.StructureAutomotopiaWindowBeam:
                    return this.laserPickData.foreStructAutomotopiaWindowBeam;
                case TerrainType.StructureAutomotopiaWindowGrate:
                    return this.laserPickData.foreStructAutomotopiaWindowGrate;
                case TerrainType.PrimalCrimvine:
                    return this.laserPickData.forePrimalCrimVine;
                case TerrainType.PrimalPod:
                    return this.laserPickData.forePrimalPod;
                case TerrainType.PrimalVine:
                    return this.laserPickData.forePrimalVine;
                case TerrainType.Lab:
                    return this.laserPickData.foreStructLab;
                case TerrainType.LabWindow:
                    return this.laserPickData.foreStructLabWindow;
                case TerrainType.LivingWindow:
                    return this.laserPickData.foreStructLivingWindow;
                case TerrainType.NestCrab:
                    return this.laserPickData.foreNestCrab;
                case TerrainType.NestJelly:
                    return this.laserPickData.foreNestJelly;
                case TerrainType.NestRaptor:
                    return this.laserPickData.foreNestRaptor;
                case TerrainType.NestZombie:
                    return this.laserPickData.foreNestZombie;
                case TerrainType.TerraformPipe:
                    return this.laserPickData.foreStructTerraformPipe;
                case TerrainType.TerraformWindow:
                    return this.laserPickData.foreStructTerraformWindow;
                case TerrainType.TerraformZag:
                    return this.laserPickData.foreStructTerraformZag;
                case TerrainType.ArkPlatform:
                    return this.laserPickData.foreStructArkPlatform;
                default:
                    return this.laserPickData.backStructural;
            }
        }
        // Background layer table, reached only when foregroundMode is false.
        switch (type)
        {
            case TerrainType.Dirt:
                return this.laserPickData.backDirt;
            case TerrainType.Rock:
                return this.laserPickData.backRock;
            case TerrainType.Mud:
                return this.laserPickData.backMud;
            case TerrainType.Clay:
                return this.laserPickData.backClay;
            case TerrainType.Aluminum:
                return this.laserPickData.backAluminum;
            case TerrainType.Titanium:
                return this.laserPickData.backTitanium;
            case TerrainType.Uranium:
                return this.laserPickData.backUranium;
            case TerrainType.Radium:
                return this.laserPickData.backRadium;
            case TerrainType.Promethium:
                return this.laserPickData.backPromethium;
            case TerrainType.Ice:
                return this.laserPickData.backIce;
            case TerrainType.DarkMatter:
                return this.laserPickData.backDarkMatter;
            case TerrainType.Biomass:
                return this.laserPickData.backBiomass;
            case TerrainType.StructureDirt:
                return this.laserPickData.backStructDirt;
            case TerrainType.StructureClay:
                return this.laserPickData.backStructClay;
            case TerrainType.StructureMud:
                return this.laserPickData.backStructMud;
            case TerrainType.StructureRock:
                return this.laserPickData.backStructRock;
            case TerrainType.StructureIce:
                return this.laserPickData.backStructIce;
            case TerrainType.StructureAluminum:
                return this.laserPickData.backStructAluminum;
            case TerrainType.StructureTitanium:
                return this.laserPickData.backStructTitanium;
            case TerrainType.StructureUranium:
                return this.laserPickData.backStructUranium;
            case TerrainType.StructurePromethium:
                return this.laserPickData.backStructPromethium;
            case TerrainType.StructureRadium:
                return this.laserPickData.backStructRadium;
            case TerrainType.StructureDarkMatter:
                return this.laserPickData.backStructDarkMatter;
            case TerrainType.StructureBiomass:
                return this.laserPickData.backStructBiomass;
            case TerrainType.ArtificalAutomation:
                return this.laserPickData.backStructArtificalAutomation;
            case TerrainType.ArtificalEgyptian:
                return this.laserPickData.backStructArtificalEgyptian;
            case TerrainType.ArtificalFantic:
                return this.laserPickData.backStructArtificalFantic;
            case TerrainType.ArtificalHeadHunter:
                return this.laserPickData.backStructArtificalHeadHunter;
            case TerrainType.StructureHeadHunterBamboo:
                return this.laserPickData.backStructHeadHunterBamboo;
            case TerrainType.StructureHeadHunterDetail:
                return this.laserPickData.backStructHeadHunterDetail;
            case TerrainType.StructureHeadHunterGlyph:
                return this.laserPickData.backStructHeadHunterGlyph;
            case TerrainType.StructureHeadHunterTech:
                return this.laserPickData.backStructHeadHunterTech;
            case TerrainType.StructureHeadHunterTile:
                return this.laserPickData.backStructHeadHunterTile;
            case TerrainType.StructureHeadHunterWindow:
                return this.laserPickData.backStructHeadHunterWindow;
            case TerrainType.StructurePenguinHeat:
                return this.laserPickData.backStructPenguinHeat;
            case TerrainType.StructurePenguinIceBlock:
                return this.laserPickData.backStructPenguinIceBlock;
            case TerrainType.StructurePenguinOrWhite:
                return this.laserPickData.backStructPenguinOrwhite;
            case TerrainType.StructurePenguinPipeline:
                return this.laserPickData.backStructPenguinPipeline;
            case TerrainType.StructurePenguinTech:
                return this.laserPickData.backStructPenguinTech;
            case TerrainType.StructurePenguinWindow:
                return this.laserPickData.backStructPenguinWindow;
            case TerrainType.StructureCandyCane:
                return this.laserPickData.backStructCandyCane;
            case TerrainType.StructureAutomotopiaCleanWhite:
                return this.laserPickData.backStructAutomotopiaCleanWhite;
            case TerrainType.StructureAutomotopiaCooler:
                return this.laserPickData.backStructAutomotopiaCooler;
            case TerrainType.StructureAutomotopiaCordWall:
                return this.laserPickData.backStructAutomotopiaCordWall;
            case TerrainType.StructureAutomotopiaPowerBeam:
                return this.laserPickData.backStructAutomotopiaPowerBeam;
            case TerrainType.StructureAutomotopiaWindowBeam:
                return this.laserPickData.backStructAutomotopiaWindowBeam;
            case TerrainType.StructureAutomotopiaWindowGrate:
                return this.laserPickData.backStructAutomotopiaWindowGrate;
            case TerrainType.PrimalCrimvine:
                return this.laserPickData.backPrimalCrimVine;
            case TerrainType.PrimalPod:
                return this.laserPickData.backPrimalPod;
            case TerrainType.PrimalVine:
                return this.laserPickData.backPrimalVine;
            case TerrainType.Lab:
                return this.laserPickData.backStructLab;
            case TerrainType.LabWindow:
                return this.laserPickData.backStructLabWindow;
            case TerrainType.LivingWindow:
                return this.laserPickData.backStructLivingWindow;
            case TerrainType.NestCrab:
                return this.laserPickData.backNestCrab;
            case TerrainType.NestJelly:
                return this.laserPickData.backNestJelly;
            case TerrainType.NestRaptor:
                return this.laserPickData.backNestRaptor;
            case TerrainType.NestZombie:
                return this.laserPickData.backNestZombie;
            case TerrainType.TerraformPipe:
                return this.laserPickData.backStructTerraformPipe;
            case TerrainType.TerraformWindow:
                return this.laserPickData.backStructTerraformWindow;
            case TerrainType.TerraformZag:
                return this.laserPickData.backStructTerraformZag;
            case TerrainType.ArkPlatform:
                return this.laserPickData.backStructArkPlatform;
            default:
                return this.laserPickData.backStructural;
        }
    }

    /// <summary>
    /// Returns the XP for the terrain currently at the given tile in the chosen layer. Only natural
    /// terrain and the listed structure types pay; any other type yields 0. OnUpdate calls it
    /// before damaging each tile and adds the result only if that damage succeeds.
    /// </summary>
    public virtual int GetScienceXP(bool foregroundMode, int targetX, int targetY)
    {
        TerrainType type;
        if (foregroundMode)
        {
            type = this.owner.EOSWorld.GetForeground(targetX, targetY);
        }
        else
        {
            type = this.owner.EOSWorld.GetBackground(targetX, targetY);
        }
        switch (type)
        {
            case TerrainType.Dirt:
                return ScienceXP.SCIENCE_PER_DIRT;
            case TerrainType.Rock:
                return ScienceXP.SCIENCE_PER_ROCK;
            case TerrainType.Mud:
                return ScienceXP.SCIENCE_PER_MUD;
            case TerrainType.Clay:
                return ScienceXP.SCIENCE_PER_CLAY;
            case TerrainType.Ice:
                return ScienceXP.SCIENCE_PER_ICE;
            case TerrainType.Biomass:
                return ScienceXP.SCIENCE_PER_BIOMASS;
            case TerrainType.Aluminum:
                return ScienceXP.SCIENCE_PER_ALUMINUM;
            case TerrainType.Uranium:
                return ScienceXP.SCIENCE_PER_URANIUM;
            case TerrainType.Titanium:
                return ScienceXP.SCIENCE_PER_TITANIUM;
            case TerrainType.Radium:
                return ScienceXP.SCIENCE_PER_RADIUM;
            case TerrainType.DarkMatter:
                return ScienceXP.SCIENCE_PER_DARKMATTER;
            case TerrainType.Promethium:
                return ScienceXP.SCIENCE_PER_PROMETHIUM;
            case TerrainType.StructureDirt:
                return ScienceXP.SCIENCE_PER_STRUCTUREDIRT;
            case TerrainType.StructureRock:
                return ScienceXP.SCIENCE_PER_STRUCTUREROCK;
            case TerrainType.StructureMud:
                return ScienceXP.SCIENCE_PER_STRUCTUREMUD;
            case TerrainType.StructureClay:
                return ScienceXP.SCIENCE_PER_STRUCTURECLAY;
            case TerrainType.StructureIce:
                return ScienceXP.SCIENCE_PER_STRUCTUREICE;
            case TerrainType.StructureBiomass:
                return ScienceXP.SCIENCE_PER_STRUCTUREBIOMASS;
            case TerrainType.StructureAluminum:
                return ScienceXP.SCIENCE_PER_STRUCTUREALUMINUM;
            case TerrainType.StructureUranium:
                return ScienceXP.SCIENCE_PER_STRUCTUREURANIUM;
            case TerrainType.StructureTitanium:
                return ScienceXP.SCIENCE_PER_STRUCTURETITANIUM;
            case TerrainType.StructureRadium:
                return ScienceXP.SCIENCE_PER_STRUCTURERADIUM;
            case TerrainType.StructureDarkMatter:
                return ScienceXP.SCIENCE_PER_STRUCTUREDARKMATTER;
            case TerrainType.StructurePromethium:
                return ScienceXP.SCIENCE_PER_STRUCTUREPROMETHIUM;
            case TerrainType.StructureHeadHunterBamboo:
                return ScienceXP.SCIENCE_PER_STRUCTUREHEADHUNTERBAMBOO;
            case TerrainType.StructureHeadHunterDetail:
                return ScienceXP.SCIENCE_PER_STRUCTUREHEADHUNTERDETAIL;
            case TerrainType.StructureHeadHunterGlyph:
                return ScienceXP.SCIENCE_PER_STRUCTUREHEADHUNTERGLYPH;
            case TerrainType.StructureHeadHunterTech:
                return ScienceXP.SCIENCE_PER_STRUCTUREHEADHUNTERTECH;
            case TerrainType.StructureHeadHunterTile:
                return ScienceXP.SCIENCE_PER_STRUCTUREHEADHUNTERTILE;
            case TerrainType.StructureHeadHunterWindow:
                return ScienceXP.SCIENCE_PER_STRUCTUREHEADHUNTERWINDOW;
            case TerrainType.StructurePenguinHeat:
                return ScienceXP.SCIENCE_PER_STRUCTUREPENGUINHEAT;
            case TerrainType.StructurePenguinIceBlock:
                return ScienceXP.SCIENCE_PER_STRUCTUREPENGUINICEBLOCK;
            case TerrainType.StructurePenguinOrWhite:
                return ScienceXP.SCIENCE_PER_STRUCTUREPENGUINORWHITE;
            case TerrainType.StructurePenguinPipeline:
                return ScienceXP.SCIENCE_PER_STRUCTUREPENGUINPIPELINE;
            case TerrainType.StructurePenguinTech:
                return ScienceXP.SCIENCE_PER_STRUCTUREPENGUINTECH;
            case TerrainType.StructurePenguinWindow:
                return ScienceXP.SCIENCE_PER_STRUCTUREPENGUINWINDOW;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Fills terrainHash from every TileData in the database, indexed by tileType. When two entries
    /// share a tileType, the later one in the list wins; slots with no entry stay null.
    /// </summary>
    public void SetupHash()
    {
        this.terrainHash = new TileData[76];
        List<TileData> tangibles = EGame.i.getDatabase().getTangibles<TileData>();
        foreach (TileData tileData in tangibles)
        {
            this.terrainHash[(int)tileData.tileType] = tileData;
        }
    }

    /// <summary>
    /// Rebuilds the table on every call, then returns the guid of the TileData registered for the
    /// type, or null when there is none. OnUpdate calls it up to twice per dig frame.
    /// </summary>
    public string GetTerrainDebris(TerrainType type)
    {
        this.SetupHash();
        if (this.terrainHash[(int)type] == null)
        {
            return null;
        }
        return this.terrainHash[(int)type].guid;
    }

    /// <summary>
    /// Removes the lasers listed below and stops the deep, crush and end sounds, nulling each field
    /// so later null checks treat them as gone.
    /// </summary>
    public override void OnExit()
    {
        if (this.fgLaserOn != null)
        {
            Laser.Remove(this.fgLaserOn);
        }
        if (this.fgLaserOff != null)
        {
            Laser.Remove(this.fgLaserOff);
        }
        if (this.bgLaserOff != null)
        {
            Laser.Remove(this.bgLaserOff);
        }
        if (this.crushSound != null)
        {
            this.crushSound.Stop();
            this.crushSound = null;
        }
        if (this.deepSound != null)
        {
            this.deepSound.Stop();
            this.deepSound = null;
        }
        if (this.endSound != null)
        {
            this.endSound.Stop();
            this.endSound = null;
        }
    }

    /// <summary>
    /// Current layer, as toggled by OnReload or set by a received message.
    /// </summary>
    public bool GetForegroundMode()
    {
        return this.foregroundMode;
    }

    /// <summary>
    /// Current dig target, where (0,0) means nothing is targeted.
    /// </summary>
    public Point GetTargetPoint()
    {
        return this.targetPoint;
    }
}
