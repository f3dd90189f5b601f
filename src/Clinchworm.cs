/*
 * Drives a worm creature built from twelve pawns (a head, ten body segments and a tail) that
 * follow a trail of recorded head positions. The host steers the head with a random drift inside
 * 50 units of spawn, blasts the tile under it and fires timed projectile volleys. After each
 * circle volley it pauses for five seconds, and clients learn of the pause through a one-bit
 * network update. Both sides replay the trail and the grab logic, which pins a player ahead of the
 * head. Only the tail takes damage, and damaging it frees the grabbed player.
 */
using Lidgren.Network;
using UnityEngine;
using System.Collections.Generic;

[Factory("Creatures", "Clinchworm")]
public class Clinchworm : BaseCreature
{
    public const float MOVE_SPEED = 0.16f;
    public const float SEGMENT_RADIUS = 3f;
    public const int MIDDLE_SEGMENTS = 10;
    public const float WONDER_POWER = 0.08f;
    public const float MAX_WONDER_DISTANCE = 50f;
    public const float MAX_TRACK_FIRE_DISTANCE = 300f;
    public const float PAUSE_FOR_TRACK_SHOT = 5f;
    public const float TIME_PLAYER_NOMED = 5f;
    /// <summary>
    /// Number of trail points between consecutive pawns, set in OnInit to round(3 / 0.16) =
    /// round(18.75) = 19. Pawn k therefore follows trail point 19·k.
    /// </summary>
    private int crumLength;

    private bool hostPaused;

    //Sounds
    private SoundData ricochetSound;
    private SoundData tailImpactSound;
    private SoundData screamSound;
    private SoundData aggroSound;

    //Projectiles
    private ProjectileData shotData;
    private ProjectileData circleData;

    //pawns positions and stuff
    private LinkedList<Vector2> positions = new LinkedList<Vector2>();
    private Vector2 direction = Vector2.up;
    private Pawn[] pawns = new Pawn[12];
    /// <summary>
    /// Trail of head positions, newest first. OnInit fills it with 19·12 = 228 points. Each
    /// FixedUpdate adds one point and drops one, so the count stays the same.
    /// </summary>
    private LinkedList<Vector2> pawnPositions = new LinkedList<Vector2>();

    private Vector2 lastRecordedPosition = Vector2.zero;
    private Timer ricochetTimer = new Timer(0.5f);
    private Timer screamTimer = new Timer(2.0f);
    private Timer damageFlash = new Timer(0.2f);
    /// <summary>
    /// Host-side pause, created with zero length. It is set to five seconds after each circle
    /// volley, and Update and FixedUpdate return early until it runs out.
    /// </summary>
    private Timer pauseTimer = new Timer(0f);
    private Timer fireProjectileTimer = new Timer(2f);
    private Timer fireCircleTimer = new Timer(15f);
    private Timer nomTime = new Timer(5f);

    /// <summary>
    /// Player held by the head, or null. Each release path (timeout, downed or incapacitated, tail
    /// damage, death) removes the parent controller and restores physics and terrain.
    /// </summary>
    private PlayerEntity nomedPlayer = null;

    private Entity[] entities = new Entity[16];  

    public override void BaseCreature_OnInit()
    {
        ricochetSound = EGame.i.getDatabase().getTangible<SoundData>("A4F74400-9F4A-4256-9548-5E8FA7C2F4AF");
        tailImpactSound = EGame.i.getDatabase().getTangible<SoundData>("9F990D04-79A7-4BF2-99D9-E31475355782");
        screamSound = EGame.i.getDatabase().getTangible<SoundData>("D0F20041-6999-45BE-BA2E-D5C8E3F0FDB9");
        aggroSound = EGame.i.getDatabase().getTangible<SoundData>("Sound/Ent/clinchworm_yell_3.wav");
        shotData = EGame.i.getDatabase().getTangible<ProjectileData>("Proj/Ent/ClinchwormTrackShot.json");
        circleData = EGame.i.getDatabase().getTangible<ProjectileData>("Proj/Ent/ClinchwormCircle.json");

        crumLength = Mathf.RoundToInt(SEGMENT_RADIUS / MOVE_SPEED);

        // The tail is created before the loop because the loop's branches create only the head and
        // the body pawns. The loop then configures all twelve pawns.
        this.pawns[pawns.Length - 1] = PawnManager.CreatePawn("TailPawn", spawnPosition + -Vector2.up * (pawns.Length * 3), "TailPawn");
        this.scriptedEntity.nearEntityRange = 3f;
        for (int i = 0; i < pawns.Length; i++)
        {
            if (i == 0)
            {
                this.pawns[i] = PawnManager.CreatePawn("HeadPawn", spawnPosition, "HeadPawn");
            }
            else if (i != pawns.Length - 1)
            {
                this.pawns[i] = PawnManager.CreatePawn("BodyPawn", spawnPosition + -Vector2.up * ((i + 1) * 3), "BodyPawn" + i);
            }
            this.pawns[i].factionID = 2;
            this.pawns[i].rotation = 90;
            this.pawns[i].ignoreTerrain = true;
        }

        // Pre-fills all 228 trail points in 0.16 steps straight down from spawn, so every pawn has
        // a point to follow from the first step.
        Vector2 pos = spawnPosition;
        int len = crumLength * pawns.Length;
        for (int i = 0; i < len; i++)
        {
            pos += -Vector2.up * MOVE_SPEED;
            pawnPositions.AddLast(pos);
        }

        nomTime.forceDone();
    }
    /// <summary>
    /// The head and body segments act as armour: they return 0 damage and play a ricochet at most
    /// once per 0.5 s. Any other pawn, here only the tail, takes the full amount, plays an impact
    /// sound, screams at most every 2 s and drops the grabbed player.
    /// </summary>
    public override int BaseCreature_OnPawnDamaged(Pawn pawn, int amount)
    {
        if (pawn.UniqueName.StartsWith("BodyPawn") || pawn.UniqueName == "HeadPawn")
        {
            if (ricochetTimer.expired())
            {
                PlaySound(ricochetSound, true);
                ricochetTimer.reset();
            }
            return 0;
        }
        else
        {
            damageFlash.reset();
            PlaySound(tailImpactSound, true);
            if (screamTimer.expired())
            {
                PlaySound(screamSound, true);
                screamTimer.reset();
            }
            if (nomedPlayer != null)
            {
                nomedPlayer.RemoveParentController();
                nomedPlayer.ignorePhysics = false;
                nomedPlayer.ignoreTerrain = false;
                nomedPlayer = null;
            }
            return amount;
        }
    }
    /// <summary>
    /// Returns faction-1 entities within 300 units, excluding the worm itself. It reads the shared
    /// 16-slot buffer and stops at the first null slot.
    /// </summary>
    private List<Entity> GetNearPlayers()
    {
        int entityCount = this.scriptedEntity.EOSWorld.getEntitiesInRange(this.scriptedEntity.pos, Clinchworm.MAX_TRACK_FIRE_DISTANCE, this.scriptedEntity, ref this.entities);
        List<Entity> list = new List<Entity>();
        for (int i = 0; i < entityCount; i++)
        {
            if (this.entities[i] == null)
            {
                break;
            }
            if (this.entities[i].factionID != 1)
            {
                continue;
            }
            list.Add(this.entities[i]);
        }
        return list;
    }
    /// <summary>
    /// The host sends one bit saying whether it is paused, padded to a whole byte. OnReceiveUpdate
    /// must read the bit and the padding in the same order.
    /// </summary>
    public override void BaseCreature_OnCreateUpdate(NetOutgoingMessage msg)
    {
        msg.Write(!pauseTimer.expired());
        msg.WritePadBits();
    }

    public override void BaseCreature_OnReceiveUpdate(NetIncomingMessage msg)
    {
        hostPaused = msg.ReadBoolean();
        msg.ReadPadBits();
    }

    public override void BaseCreature_Update()
    {
        if (!gc.net.IsClient)
        {
            if (!pauseTimer.expired())
            {
                return;
            }
        }
        else
        {
            if (hostPaused) return;
        }
        if (!gc.net.IsClient)
        {
            // Circle volley every 15 s at 50 damage. Each body pawn fires along its own heading a
            // projectile that OnProjectileEvent steers toward a nearby player. The pause and the
            // timer reset happen even when no player is in range.
            if (this.fireCircleTimer.expired())
            {
                base.selectedAttackDamage = 50;
                List<Entity> nearPlayers = this.GetNearPlayers();
                if (nearPlayers.Count != 0)
                {
                    for (int i = 1; i < this.pawns.Length - 1; i++)
                    {
                        Pawn pawn = this.pawns[i];
                        Vector2 muzzleForward = new Vector2(Mathf.Cos(pawn.rotation * Mathf.Deg2Rad), Mathf.Sin(pawn.rotation * Mathf.Deg2Rad));
                        // Maps body pawns to players round-robin. With 3 players, pawns 1, 4, 7
                        // and 10 chase the first player, pawns 2, 5 and 8 the second, and pawns 3,
                        // 6 and 9 the third.
                        Entity customEntity = nearPlayers[(i - 1) % nearPlayers.Count];
                        nProjectile proj = base.FireProjectile(this.circleData, new ProjectileConfig(){position = pawn.pos - pawn.offset, muzzleForward = muzzleForward, fireSpeed = 20f, maxLifeTime = 5f});
                        proj.customEntity = customEntity;
                        proj.onProjectileEvent += OnProjectileEvent;
                    }
                }
                this.pauseTimer.set(5f);
                this.fireCircleTimer.reset();
            }

            // Track volley every 2 s at 150 damage. Three shots leave the head along its heading
            // and at 45° to either side, and one leaves the tail pointing opposite its heading.
            // None of these shots are subscribed to OnProjectileEvent.
            if (this.fireProjectileTimer.expired())
            {
                base.selectedAttackDamage = 150;
                Pawn pawn2 = this.pawns[0];
                Pawn pawn3 = this.pawns[this.pawns.Length - 1];
                Vector2 muzzleForward2 = new Vector2(Mathf.Cos(pawn2.rotation * Mathf.Deg2Rad), Mathf.Sin(pawn2.rotation * Mathf.Deg2Rad));
                Vector2 muzzleForward3 = new Vector2(Mathf.Cos((pawn2.rotation + 45f) * Mathf.Deg2Rad), Mathf.Sin((pawn2.rotation + 45f) * Mathf.Deg2Rad));
                Vector2 muzzleForward4 = new Vector2(Mathf.Cos((pawn2.rotation - 45f) * Mathf.Deg2Rad), Mathf.Sin((pawn2.rotation - 45f) * Mathf.Deg2Rad));
                Vector2 muzzleForward5 = new Vector2(Mathf.Cos((pawn3.rotation - 180f) * Mathf.Deg2Rad), Mathf.Sin((pawn3.rotation - 180f) * Mathf.Deg2Rad));
                base.FireProjectile(this.shotData, new ProjectileConfig(){position = pawn2.pos - pawn2.offset, muzzleForward = muzzleForward2, fireSpeed = 20f, maxLifeTime = 5f});
                base.FireProjectile(this.shotData, new ProjectileConfig(){position = pawn2.pos - pawn2.offset, muzzleForward = muzzleForward3, fireSpeed = 20f, maxLifeTime = 5f});
                base.FireProjectile(this.shotData, new ProjectileConfig(){position = pawn2.pos - pawn2.offset, muzzleForward = muzzleForward4, fireSpeed = 20f, maxLifeTime = 5f});
                base.FireProjectile(this.shotData, new ProjectileConfig(){position = pawn3.pos - pawn3.offset, muzzleForward = muzzleForward5, fireSpeed = 20f, maxLifeTime = 5f});
                this.fireProjectileTimer.reset();
            }
        }
    }

    public override void BaseCreature_onKill()
    {
        if (this.nomedPlayer != null)
        {
            this.nomedPlayer.RemoveParentController();
            this.nomedPlayer.ignorePhysics = false;
            this.nomedPlayer.ignoreTerrain = false;
        }
    }
    public override void BaseCreature_FixedUpdate()
    {
        if (!gc.net.IsClient)
        {
            if (!pauseTimer.expired())
            {
                return;
            }
        }
        else 
        {
            if (hostPaused) return;
        }
        if (!gc.net.IsClient)
        {
            // Adding a random direction scaled by 0.08 and renormalising turns the heading
            // slightly each step while keeping it a unit vector. The head therefore always moves
            // exactly 0.16 per step.
            this.direction = (this.direction + BaseCreature.rand.Direction() * Clinchworm.WONDER_POWER).normalized;
            // 2500 is 50 squared, so beyond 50 units from spawn the heading flips back toward
            // home.
            if ((base.scriptedEntity.pos - base.spawnPosition).sqrMagnitude > 2500f)
            {
                this.direction = -this.direction;
            }
            base.scriptedEntity.pos += this.direction * Clinchworm.MOVE_SPEED;
        }

        this.pawnPositions.AddFirst(base.scriptedEntity.pos - new Vector2(1.5f, 1.5f));

        if (!gc.net.IsClient)
        {
            TerrainType foreground = base.scriptedEntity.EOSWorld.GetForeground(Mathf.RoundToInt(base.scriptedEntity.pos.x), Mathf.RoundToInt(base.scriptedEntity.pos.y));
            // Every foreground type except these two is blasted at the head's rounded tile with a
            // very large damage value.
            if (foreground != TerrainType.Unobtainium && foreground != TerrainType.UnoArtificalRustTraining)
            {
                base.scriptedEntity.EOSWorld.DoDamageTile(true, TileDamageType.Blast, BaseCreature.rand.Next(0, 1) == 1, 999999, Mathf.RoundToInt(base.scriptedEntity.pos.x), Mathf.RoundToInt(base.scriptedEntity.pos.y), true, false);
            }
        }

        if (this.nomedPlayer != null)
        {
            // Releases the player as soon as the hold time ends or the player is downed or
            // incapacitated. forceDone leaves the timer expired for the next grab.
            if (nomTime.expired() || nomedPlayer.Death.Downed || nomedPlayer.Death.Incapped)
            {
                this.nomedPlayer.RemoveParentController();
                this.nomedPlayer.ignorePhysics = false;
                this.nomedPlayer.ignoreTerrain = false;
                this.nomedPlayer = null;
                nomTime.forceDone();
            }
            else
            {
                this.nomedPlayer.vel = Vector2.zero;
                this.nomedPlayer.ignorePhysics = true;
                this.nomedPlayer.ignoreTerrain = true;
                this.nomedPlayer.pos = base.scriptedEntity.pos + direction * 2f;
            }
        }

        if (this.nomedPlayer == null)
        {
            for (int i = 0; i < base.scriptedEntity.nearEntities.Length; i++)
            {
                if (base.scriptedEntity.nearEntities[i] == null)
                {
                    break;
                }
                if (base.scriptedEntity.nearEntities[i].entityTypeID == EntityType.Player)
                {
                    Vector2 headDir = new Vector2(Mathf.Cos(this.pawns[0].rotation * Mathf.Deg2Rad), Mathf.Sin(this.pawns[0].rotation * Mathf.Deg2Rad));
                    Vector2 target = this.pawns[0].pos - base.scriptedEntity.nearEntities[i].pos;
                    // A player is grabbed within 3 units (9 is 3 squared) and only when in front
                    // of the head. Target points from the player to the head, so a dot product
                    // below -0.9 means the player lies within about 26° of the head's facing.
                    if (target.sqrMagnitude <= 9)
                    {
                        float dot = Vector2.Dot(headDir, target.normalized);
                        if (dot < -0.9f)
                        {
                            nomedPlayer = base.scriptedEntity.nearEntities[i] as PlayerEntity;
                            nomedPlayer.SetParentController(base.scriptedEntity);
                            nomedPlayer.ignorePhysics = true;
                            PlaySound(aggroSound, true);
                            nomTime.reset();
                            break;
                        }
                    }
                }
            }
        }

        if (this.pawnPositions.Count > this.pawns.Length * this.crumLength)
        {
            this.pawnPositions.RemoveLast();
        }
        int crumbIndex = 0;
        LinkedListNode<Vector2> linkedListNode = this.pawnPositions.First;
        while (linkedListNode != null)
        {
            // Only every 19th point drives a pawn: points 0, 19, 38 … 209 map to pawns 0 to 11.
            if (crumbIndex % this.crumLength == 0)
            {
                // vel is set only to derive a heading and is then cleared, so pawns move solely
                // through the two lerps. Rotation eases by 4·fixedDeltaTime per step. Position
                // closes 5·fixedDeltaTime of the gap each step, which is 10% with a 0.02 s step.
                Vector2 vel = linkedListNode.Value - this.pawns[crumbIndex / this.crumLength].pos;
                this.pawns[crumbIndex / this.crumLength].vel = vel;
                vel.Normalize();
                this.pawns[crumbIndex / this.crumLength].rotation = Mathf.LerpAngle(this.pawns[crumbIndex / this.crumLength].rotation, Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg, Time.fixedDeltaTime * 4f);
                this.pawns[crumbIndex / this.crumLength].pos = Vector2.Lerp(this.pawns[crumbIndex / this.crumLength].pos, linkedListNode.Value, Time.fixedDeltaTime * 5f);
                this.pawns[crumbIndex / this.crumLength].vel = Vector2.zero;
            }
            crumbIndex++;
            if (crumbIndex >= this.pawns.Length * this.crumLength)
            {
                break;
            }
            linkedListNode = linkedListNode.Next;
        }
    }
    /// <summary>
    /// On each update event, turns a homing projectile toward its customEntity at speed 20. The
    /// blend factor is the seconds since the previous update times 10, clamped by Lerp to 1. For
    /// example, 0.02 s moves the velocity 20% of the way, and 0.1 s or more replaces it.
    /// customDouble stores the previous update time, and the method always returns true.
    /// </summary>
    public bool OnProjectileEvent(nProjectile projectile, ProjectileEvent evt)
    {
        switch (evt)
        {
            case ProjectileEvent.update:
                if (projectile.customEntity != null)
                {
                    Vector2 vector = projectile.customEntity.pos - projectile.pos;
                    vector = vector.normalized * 20f;

                    projectile.vel = Vector2.Lerp(projectile.vel, vector, (float)(gc.system.Time - projectile.customDouble) * 10f);
                    projectile.customDouble = gc.system.Time;
                }
                break;
        }
        return true;
    }
}
