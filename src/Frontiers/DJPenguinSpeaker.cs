/*
 * Drives a speaker prop that fires leftward projectiles after a delay and mirrors its visual state
 * to clients. A caller arms it with SetGlowTimer, which stores the projectile speed, restarts
 * glowTimer and sets firePending. While that timer runs, update shows the attack frames. Once it
 * expires, update calls Fire and switches to the build-up frames. Fire spawns the projectile only
 * where the game is not a client, and it restarts fireBounceTimer, whose 0.5 s drives a small
 * sideways shake of the speaker sprite. SetShieldColor picks one of three shields and the glow
 * delay used by the next arming; on a server each of these steps sends a one-byte DJPenEvent that
 * BaseCreature_OnReceiveMessage replays on the receiving side.
 */
using System.Linq;
using UnityEngine;
using Lidgren;
using Lidgren.Network;
namespace Frontiers
{
    /// <summary>
    /// DJ Penguin's Speakers
    /// 
    /// For the most part, this works closely with DJ Penguin. Speakers should be used 
    /// exclusively by DJ Penguin. He needs them to attack, and the speakers do not 
    /// function independently from him.
    /// </summary>
    [Factory("Creatures", "DJPenguinSpeaker")]
    public class DJPenguinSpeaker : BaseCreature
    {
        //Attack Animations
        private AnimationEffect SpeakerAttack;
        /// <summary>
        /// Each ...Pos field is a sprite offset that loadTangibles reads from the creature's custom
        /// data, with (1, 1) passed as the default. It is read only once, when BaseCreature_OnInit
        /// builds the matching effect, so changing it later does not move anything.
        /// </summary>
        private Vector2 SpeakerAttackPos;
        private AnimationEffect SpeakerBuildUp;
        private Vector2 SpeakerBuildUpPos;
        private AnimationEffect Back;
        private Vector2 BackPos;
        private AnimationEffect CoreAttack;
        private Vector2 CoreAttackPos;
        private AnimationEffect CoreBuildUp;
        private Vector2 CoreBuildUpPos;
        private AnimationEffect EyeAttack;
        private Vector2 EyeAttackPos;
        private AnimationEffect EyeBuildUp;
        private Vector2 EyeBuildUpPos;
        private AnimationEffect RedAttack;
        private Vector2 RedAttackPos;
        private AnimationEffect RedBuildUp;
        private Vector2 RedBuildUpPos;
        private AnimationEffect MiniExhaust;
        private Vector2 MiniExhaustPos;
        private AnimationEffect MiniFan;
        private Vector2 MiniFanPos;

        /// <summary>
        /// Animation for DJ's Speaker Shielding
        /// </summary>
        public AnimationEffect ShieldBlue;
        /// <summary>
        /// The three shields share one position, so showing one and hiding the others swaps the
        /// colour in place. Only blue starts visible, and SetShieldColor keeps exactly one shown.
        /// </summary>
        public AnimationEffect ShieldOrange;
        public AnimationEffect ShieldRed;

        /// <summary>
        /// Set when the glow timer is armed and cleared by Fire, so each arming yields at most one
        /// shot on the firing side.
        /// </summary>
        private bool firePending;
        /// <summary>
        /// Restarted by Fire. While it runs, update shakes SpeakerAttack sideways; after it
        /// expires, the sprite sits back at startingX.
        /// </summary>
        private Timer fireBounceTimer = new Timer(0.5);
        /// <summary>
        /// Starts at zero and is set to glowTime at init and on each arming. Its expiry is what
        /// update waits for before firing and before switching to the build-up frames.
        /// </summary>
        public Timer glowTimer = new Timer(0);

        /// <summary>
        /// X position of SpeakerAttack right after construction, the rest point that the shake
        /// returns to.
        /// </summary>
        private float startingX;
        /// <summary>
        /// Speed used by the next Fire; each SetGlowTimer call replaces it.
        /// </summary>
        private float projSpeed = 40f;
        /// <summary>
        /// Delay in seconds from arming to firing. SetShieldColor sets it to 1.5, 1.2 or 0.8, and a
        /// new value only takes effect the next time glowTimer is set.
        /// </summary>
        private double glowTime = 1.5;

        /// <summary>
        /// Looked up once at init; if the lookup yields null, BaseCreature_OnFireProjectile skips
        /// the sound.
        /// </summary>
        private SoundData mini_shot;

        public override void BaseCreature_OnInit()
        {
            //Super Boring Animation Stuff.
            scriptedEntity.anims.Add("Off", new Animation(new AnimationSheet("DJStuff/DJPen_Stuff/DJPen_SpeakerBase",192,160,"off"), 0.1f,new int[]{0}, true));
            scriptedEntity.currentAnim = scriptedEntity.anims["Off"];
            // The speaker never collides and ignores damage, so apart from its projectiles it is
            // purely visual.
            scriptedEntity.collides = Collides.Never;
            scriptedEntity.mask = CollisionType.B;
            scriptedEntity.checkAgaints = CollisionType.A;
            scriptedEntity.size = new Vector2(5, 3);
            scriptedEntity.offset = new Vector2(-3, -2);
            scriptedEntity.ignoreDamage = true;
            targetFactionID = 1;
            // Must run before the effects below, because their positions read the ...Pos fields it
            // fills; called later, every effect would be placed using the zero vector.
            loadTangibles();

            //Initialize Animations
            SpeakerAttack = new AnimationEffect(-scriptedEntity.offset.x - SpeakerAttackPos.x, -scriptedEntity.offset.y + SpeakerAttackPos.y, "DJStuff/DJPen_Stuff/DJPen_Speakers", 64, 64, 0.066f, new int[4] { 2, 3, 4, 5 }, true);
            SpeakerBuildUp = new AnimationEffect(-scriptedEntity.offset.x - SpeakerBuildUpPos.x, -scriptedEntity.offset.y + SpeakerBuildUpPos.y, "DJStuff/DJPen_Stuff/DJPen_Speakers", 64, 64, 0.066f, new int[1] { 0 }, true);
            CoreAttack = new AnimationEffect(-scriptedEntity.offset.x + CoreAttackPos.x, -scriptedEntity.offset.y - CoreAttackPos.y, "DJStuff/DJPen_Stuff/DJPen_Core", 64, 64, 0.066f, new int[6] { 2, 3, 4, 5, 6, 7 }, true);
            CoreBuildUp = new AnimationEffect(-scriptedEntity.offset.x + CoreBuildUpPos.x, -scriptedEntity.offset.y - CoreBuildUpPos.y, "DJStuff/DJPen_Stuff/DJPen_Core", 64, 64, 0.066f, new int[1] { 0 }, true);
            EyeAttack = new AnimationEffect(-scriptedEntity.offset.x + EyeAttackPos.x, -scriptedEntity.offset.y - EyeAttackPos.y, "DJStuff/DJPen_Stuff/DJPen_Eye", 64, 32, 0.066f, new int[6] { 2, 3, 4, 5, 6, 7 }, true);
            EyeBuildUp = new AnimationEffect(-scriptedEntity.offset.x + EyeBuildUpPos.x, -scriptedEntity.offset.y - EyeBuildUpPos.y, "DJStuff/DJPen_Stuff/DJPen_Eye", 64, 32, 0.066f, new int[1] { 0 }, true);
            RedAttack = new AnimationEffect(-scriptedEntity.offset.x + RedAttackPos.x, -scriptedEntity.offset.y + RedAttackPos.y, "DJStuff/DJPen_Stuff/DJPen_Red", 32, 32, 0.066f, new int[6] { 2, 3, 4, 5, 6, 7 }, true);
            RedBuildUp = new AnimationEffect(-scriptedEntity.offset.x + RedBuildUpPos.x, -scriptedEntity.offset.y + RedBuildUpPos.y, "DJStuff/DJPen_Stuff/DJPen_Red", 32, 32, 0.066f, new int[1] { 0 }, true);
            Back = new AnimationEffect(-scriptedEntity.offset.x + BackPos.x, -scriptedEntity.offset.y + BackPos.y, "DJStuff/DJPen_Stuff/DJPen_Back", 192, 160, 0.066f, new int[1] { 0 }, true);
            MiniExhaust = new AnimationEffect(-scriptedEntity.offset.x + MiniExhaustPos.x, -scriptedEntity.offset.y - MiniExhaustPos.y, "DJStuff/DJPen_Stuff/DJPen_MiniExhaust", 64, 64, 0.066f, new int[6] { 2, 3, 4, 5, 6, 7 }, true);
            MiniFan = new AnimationEffect(-scriptedEntity.offset.x + MiniFanPos.x, -scriptedEntity.offset.y + MiniFanPos.y, "DJStuff/DJPen_Stuff/DJPen_MiniFan", 32, 32, 0.066f, new int[6] { 0, 1, 2, 3, 4, 5 }, true);
            // All shields sit at (3 - 2.9, 2 - 0.5) = (0.1, 1.5) relative to the entity.
            ShieldBlue = new AnimationEffect(-scriptedEntity.offset.x - 2.9f, -scriptedEntity.offset.y - 0.5f, "DJStuff/DJPen_Stuff/DJPen_BlueShield", 32, 160, 0.066f, new int[4] { 0, 1, 2, 3 }, true);
            ShieldOrange = new AnimationEffect(-scriptedEntity.offset.x - 2.9f, -scriptedEntity.offset.y - 0.5f, "DJStuff/DJPen_Stuff/DJPen_OrangeShield", 32, 160, 0.066f, new int[4] { 0, 1, 2, 3 }, true);
            ShieldRed = new AnimationEffect(-scriptedEntity.offset.x - 2.9f, -scriptedEntity.offset.y - 0.5f, "DJStuff/DJPen_Stuff/DJPen_RedShield", 32, 160, 0.066f, new int[4] { 0, 1, 2, 3 }, true);

            // Leaves blue as the starting shield, which matches the initial glowTime of 1.5.
            ShieldOrange.visible = false;
            ShieldRed.visible = false;


            //Initialize Animation Layering
            scriptedEntity.effects.addEffect(EffectDepth.First, Back);
            scriptedEntity.effects.addEffect(EffectDepth.First, SpeakerAttack);
            scriptedEntity.effects.addEffect(EffectDepth.First, SpeakerBuildUp);
            scriptedEntity.effects.addEffect(EffectDepth.First, MiniExhaust);
            scriptedEntity.effects.addEffect(EffectDepth.Last, CoreAttack);
            scriptedEntity.effects.addEffect(EffectDepth.Last, CoreBuildUp);
            scriptedEntity.effects.addEffect(EffectDepth.Last, EyeAttack);
            scriptedEntity.effects.addEffect(EffectDepth.Last, EyeBuildUp);
            scriptedEntity.effects.addEffect(EffectDepth.Last, RedAttack);
            scriptedEntity.effects.addEffect(EffectDepth.Last, RedBuildUp);
            scriptedEntity.effects.addEffect(EffectDepth.Last, MiniFan);
            scriptedEntity.effects.addEffect(EffectDepth.First, ShieldBlue);
            scriptedEntity.effects.addEffect(EffectDepth.First, ShieldOrange);
            scriptedEntity.effects.addEffect(EffectDepth.First, ShieldRed);

            mini_shot = EGame.i.getDatabase().getTangible<SoundData>("DJStuff/Stuff/DJP_Speaker_MiniShot");

            // Captured after SpeakerAttack exists, so the shake in update has a rest point.
            startingX = SpeakerAttack.pos.x;
            // Arms the timer without setting firePending, so the first expiry only switches to the
            // build-up frames and does not fire.
            glowTimer.set(glowTime);
        }

        public override void update()
        {
            base.update();//DON'T REMOVE THIS

            //If enough time has passed, fire.
            if (glowTimer.expired())
            {
                // Fire clears firePending only where the game is not a client. On a client it
                // returns early, so firePending stays set and this call repeats each update with
                // no effect.
                if (firePending)
                    Fire();

                // Runs on every update, not only on transitions, so a server sends an AttackFX or
                // BuildUpFX message each frame.
                SetActiveFX(false);
            }
            else
                SetActiveFX(true);

            //Simple Flicker Shake
            if (fireBounceTimer.expired())
            { SpeakerAttack.pos.x = startingX; }
            else
            {
                // The shake offset rises linearly to +0.2 at ratio 0.2, then falls by 0.2 over the
                // next 0.3. For example, ratio 0.1 gives +0.1; 0.2 gives +0.2; 0.35 gives 0.2 -
                // 0.2 * 0.15 / 0.3 = +0.1; and 0.5 gives 0.
                if (fireBounceTimer.ratio() < (0.2))
                { SpeakerAttack.pos.x = startingX + (float)((0.2) * (fireBounceTimer.ratio() / (0.2))); }
                else
                { SpeakerAttack.pos.x = startingX + 0.2f - (float)((0.2) * ((fireBounceTimer.ratio() - (0.2)) / (0.3))); }
            }

            //Keep Anim and Speaker pos consistent
            SpeakerBuildUp.pos.x = SpeakerAttack.pos.x;
        }

        /// Fire our projectile
        public void Fire()
        {
            // Only a non-client spawns the projectile; clients leave firePending and the shake
            // timer untouched.
            if (gc.net.IsClient)
                return;

            firePending = false;
            // Restarting this timer starts the sprite shake in update.
            fireBounceTimer.reset();

            Vector2 muzzlePos = Vector2.zero;
            Vector2 muzzleForward = Vector2.zero;
            ProjectileData data = EGame.i.getDatabase().getTangible<ProjectileData>("DJStuff/Stuff/DJPenguinBlueSpit");

            // Fires straight left, from 2 units left of the entity position and 1.5 along y, at
            // projSpeed, with a maximum lifetime of 10.
            muzzleForward = new Vector2(-1f, 0);
            muzzlePos = scriptedEntity.pos;
            muzzlePos.x -= 2f;
            muzzlePos.y += 1.5f;

            var config = new ProjectileConfig()
            {
                position = muzzlePos,
                muzzleForward = muzzleForward,
                fireSpeed = (projSpeed),
                maxLifeTime = 10f,
                brightness = 0.78f,
                lightRadius = 3f
            };

            var proj = FireProjectile(data, config);
            proj.size = new Vector2(1f, 3f);
        }

        public override void BaseCreature_OnFireProjectile(nProjectile projectile)
        {
            // Shots from the speaker pass through terrain.
            projectile.ignoreTerrain = true;
            // One-shot muzzle flash at (-3, 0.5), mirrored to follow the current animation's
            // facing.
            AnimationEffect poof = new AnimationEffect(-3, 0.5f, "DJStuff/DJPen_Stuff/DJPen_MuzzleExplosion", 32, 96, 0.066f, new int[4] { 0, 1, 2, 3, }, false);
            poof.flipX = scriptedEntity.currentAnim.flipX;
            scriptedEntity.effects.addEffect(EffectDepth.Last, poof);
            base.BaseCreature_OnFireProjectile(projectile);
            if (mini_shot != null)
            {
                gc.system.sound.Play(mini_shot, scriptedEntity.pos);
            }
        }

        //Anim sync stuff.
        public override void BaseCreature_OnReceiveMessage(NetIncomingMessage msg)
        {
            // The first byte is a DJPenEvent written by SetActiveFX, SetGlowTimer or
            // SetShieldColor. A value with no case is read and ignored.
            DJPenEvent eventType = (DJPenEvent)msg.ReadByte();

            switch (eventType)
            {
                case DJPenEvent.BuildUpFX:
                    SetActiveFX(false);
                    break;

                case DJPenEvent.AttackFX:
                    SetActiveFX(true);
                    break;

                // Restarts the timer with this side's own glowTime and marks a shot pending.
                // projSpeed is not in the message, so it keeps its local value.
                case DJPenEvent.StartGlowTimer:
                    glowTimer.set(glowTime);
                    firePending = true;
                    break;

                // Shield events go through SetShieldColor, which also sets glowTime, so a
                // StartGlowTimer message that arrives after one uses the new delay.
                case DJPenEvent.BlueShield:
                    SetShieldColor(0);
                    break;

                case DJPenEvent.OrangeShield:
                    SetShieldColor(1);
                    break;

                case DJPenEvent.RedShield:
                    SetShieldColor(2);
                    break;

            }

        }

        /// <summary>
        /// Shows the attack set (true) or the build-up set (false) of the speaker, core, eye and
        /// red effects, with exactly one of each pair visible.
        /// </summary>
        private void SetActiveFX(bool set)
        {
            SpeakerAttack.visible = set;
            SpeakerBuildUp.visible = !set;
            CoreAttack.visible = set;
            CoreBuildUp.visible = !set;
            EyeAttack.visible = set;
            EyeBuildUp.visible = !set;
            RedAttack.visible = set;
            RedBuildUp.visible = !set;

            // Only a server broadcasts. A side where IsServer is false replays the change without
            // sending it on.
            if (gc.net.IsServer)
            {
                NetOutgoingMessage message = gc.net.CreateMessage();
                if (set)
                    message.Write((byte)DJPenEvent.AttackFX);
                else
                    message.Write((byte)DJPenEvent.BuildUpFX);
                SendMessage(message);
            }
        }

        /// <summary>
        /// Arms a shot: pSpeed becomes the projectile speed, and update calls Fire once glowTimer,
        /// set to the current glowTime, expires. Calling it again before expiry restarts the delay
        /// and keeps a single pending shot.
        /// </summary>
        public void SetGlowTimer(float pSpeed)
        {
            projSpeed = pSpeed;
            glowTimer.set(glowTime);
            firePending = true;
            if (gc.net.IsServer)
            {
                NetOutgoingMessage message = gc.net.CreateMessage();
                message.Write((byte)DJPenEvent.StartGlowTimer);
                SendMessage(message);
            }
        }

        /// <summary>
        /// Maps 0, 1 and 2 to blue, orange and red, with glow delays of 1.5, 1.2 and 0.8 seconds;
        /// any other value changes nothing and sends nothing. A glowTimer that is already running
        /// keeps its old delay.
        /// </summary>
        public void SetShieldColor(int color)
        {
            switch (color)
            {
                case 0:
                    glowTime = 1.5;
                    ShieldBlue.visible = true;
                    ShieldOrange.visible = false;
                    ShieldRed.visible = false;

                    if (gc.net.IsServer)
                    {
                        NetOutgoingMessage message = gc.net.CreateMessage();
                        message.Write((byte)DJPenEvent.BlueShield);
                        SendMessage(message);
                    }
                    break;

                case 1:
                    glowTime = 1.2;
                    ShieldBlue.visible = false;
                    ShieldOrange.visible = true;
                    ShieldRed.visible = false;

                    if (gc.net.IsServer)
                    {
                        NetOutgoingMessage message = gc.net.CreateMessage();
                        message.Write((byte)DJPenEvent.OrangeShield);
                        SendMessage(message);
                    }
                    break;

                case 2:
                    glowTime = 0.8;
                    ShieldBlue.visible = false;
                    ShieldOrange.visible = false;
                    ShieldRed.visible = true;

                    if (gc.net.IsServer)
                    {
                        NetOutgoingMessage message = gc.net.CreateMessage();
                        message.Write((byte)DJPenEvent.RedShield);
                        SendMessage(message);
                    }
                    break;

            }
        }

        //za loadin Tangibles
        public void loadTangibles()
        {
            // Each call fills the field of the same name from the creature's custom data, with (1,
            // 1) passed as the default.
            this.CreatureData.customData.getVector2("SpeakerAttackPos", out SpeakerAttackPos, new UnityEngine.Vector2(1, 1));
            this.CreatureData.customData.getVector2("SpeakerBuildUpPos", out SpeakerBuildUpPos, new UnityEngine.Vector2(1, 1));
            this.CreatureData.customData.getVector2("CoreAttackPos", out CoreAttackPos, new UnityEngine.Vector2(1, 1));
            this.CreatureData.customData.getVector2("CoreBuildUpPos", out CoreBuildUpPos, new UnityEngine.Vector2(1, 1));
            this.CreatureData.customData.getVector2("EyeAttackPos", out EyeAttackPos, new UnityEngine.Vector2(1, 1));
            this.CreatureData.customData.getVector2("EyeBuildUpPos", out EyeBuildUpPos, new UnityEngine.Vector2(1, 1));
            this.CreatureData.customData.getVector2("RedAttackPos", out RedAttackPos, new UnityEngine.Vector2(1, 1));
            this.CreatureData.customData.getVector2("RedBuildUpPos", out RedBuildUpPos, new UnityEngine.Vector2(1, 1));
            this.CreatureData.customData.getVector2("MiniExhaustPos", out MiniExhaustPos, new UnityEngine.Vector2(1, 1));
            this.CreatureData.customData.getVector2("MiniFanPos", out MiniFanPos, new UnityEngine.Vector2(1, 1));
        }

    }



}
