using System.Linq;
using UnityEngine;
using Lidgren.Network;
using Ionic.Zlib;

namespace Frontiers
{
    /// <summary>
    /// Docile Crabs - basically just peaceful Evilcrabs
    /// </summary>
    [Factory("Creatures", "DocileCrab")]
    public class DocileCrab : BaseCreature
    {
        public TraceResult lastTrace;
        public float wallGrindTime = 0;
        public float speedVariation;

        public float CHASE_SPEED;       // Crab's chase run
        public float WANDER_SPEED;      // Crab's wander run
        public bool lastDirection;      // Last way he was headed, for playing animations
        public bool hasJumped = false;  // He just jumped, going from standing to not standing.
        public bool doContactDamage;    // For now, let's just have him go unarmed as I smooth out his behavior
        public float smartness;         // Rate at which he responds to cliffs by turning around

        //Timers
        public Timer jumpTimer = new Timer(1.5);
        public Timer jumpSoundCoolDown = new Timer(1.2);
        public Timer cliffCheck = new Timer(2.0);

        CollisionType collisiontype;

        public Timer attackSound = new Timer(1.5);
        public Timer footstepTimer = new Timer(0.2);

        public override void BaseCreature_OnInit()
        {
            targetFactionID = (int)Faction.Player;
            scriptedEntity.mask = CollisionType.B;
            scriptedEntity.checkAgaints = CollisionType.None;
            scriptedEntity.gravityFactor = 1.0f;
            scriptedEntity.maxVel = new Vector2(8, 20);

            // Check for chase and wander speed
            if (!scriptedEntity.data.customData.getFloat("ChaseSpeed", out CHASE_SPEED, CHASE_SPEED))
                CHASE_SPEED = 20f;

            // The default passed in is the field itself, 0 here. When the lookup fails, 10 is used
            // instead, just as 20 is for ChaseSpeed above.
            if (!scriptedEntity.data.customData.getFloat("WanderSpeed", out WANDER_SPEED, WANDER_SPEED))
                WANDER_SPEED = 10f;

            // Speed him up a little! And randomize a little.
            WANDER_SPEED += (float)(rand.NextDouble() * 5);
            // With the defaults, wander ends up in [10, 15) and chase in [20, 35).
            CHASE_SPEED += (float)(rand.NextDouble() * 15);

            // Probability in [0, 1) of turning back at a cliff while wandering.
            smartness = (float)rand.NextDouble();

            // Random starting direction. The states keep this sign and only swap the magnitude.
            scriptedEntity.accel.x = rand.NextDouble() > 0.5 ? -WANDER_SPEED : WANDER_SPEED;

            SetAnimation("walk");

            // Only the server runs the states. Clients get checkAgaints through the update
            // messages below.
            if (!gc.net.IsClient)
            {
                FSM.ChangeState(DocileCrabWander.i);
            }
        }

        public override void BaseCreature_OnCheck(Entity other)
        {
            if ((other.factionID == (int)Faction.Player) && attackSound.expired())
            {
                attackSound.reset();
                PlaySound("CrabAttack", true);
            }
        }

        public override void BaseCreature_OnCreateUpdate(NetOutgoingMessage msg)
        {
            // Holds checkAgaints as of the last BaseCreature_Update, so clients mirror the state's
            // collision mode.
            msg.Write((int)collisiontype);
        }

        public override void BaseCreature_OnReceiveUpdate(NetIncomingMessage msg)
        {
            scriptedEntity.checkAgaints = (CollisionType)msg.ReadInt32();
        }

        public override void BaseCreature_Update()
        {
            if (scriptedEntity.standing && footstepTimer.expired())
            {
                footstepTimer.reset();
                PlaySound("CrabFootsteps", true);
            }

            collisiontype = scriptedEntity.checkAgaints;

            // Any time in the air counts, so the landing sound also plays after falls, not only
            // after jumps.
            if (!scriptedEntity.standing)
                hasJumped = true;
            if (scriptedEntity.standing && hasJumped)
            {
                PlaySound("CrabLand", true);
                hasJumped = false;
            }
        }

        /// <summary>
        /// Ye Olde Cliff Check
        /// Only to be used when crab is standing. Returns how close the "cliff" is, with 0 being nothing.
        /// Allowed movement offset, pos will also be negated if moving left, so that you're guaranteed to
        /// always be checking left to right.
        /// </summary>
        /// <param name="offset">X-Offset into the cliff</param>
        /// <returns>Something in [0, 0.85]</returns>
        public float CheckTheCliff(float offset, float minDistance)
        {
            float dist = 0;
            Point endPoint;
            // The offset is scaled by the x part of the unit velocity, not just its sign. Moving
            // at (3, 4) gives 0.6 of it, and zero velocity gives no offset.
            offset = offset * scriptedEntity.vel.normalized.x;
            scriptedEntity.currentWorld.collisionMap.raycastCollision(
                scriptedEntity.pos.x + (scriptedEntity.size.x / 2) + offset,
                scriptedEntity.pos.y + (scriptedEntity.size.y / 2), 0, 25f, out dist, out endPoint);
            HelperShortCuts.EasyRayDebugX(scriptedEntity.pos.x + offset, 0, Vector2.up * 25f, Color.cyan);
            // Below minDistance there is no cliff. Otherwise it is dist / 25 clamped to [0.5,
            // 0.85]: dist 10 gives 0.5, 15 gives 0.6 and 25 gives 0.85.
            if (dist >= minDistance)
            {
                if ((dist / 25f) > 0.85f) return 0.85f;
                else if (dist / 25 < 0.5f) return 0.5f;
                else return dist / 25;
            }
            else
                return 0;
        }

        public float TheJumpPower(float powerVariance, DocileCrab crab)
        {
            // jumpPower plus a random bonus in [0, powerVariance). Callers negate it for vel.y.
            float vertJumpStrength = crab.CreatureData.jumpPower + ((float)rand.NextDouble() * powerVariance);
            return vertJumpStrength;
        }
    }
}
