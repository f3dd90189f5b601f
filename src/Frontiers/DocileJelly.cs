/*
 * Defines a floating jelly creature and the pursue and dazed states of its FSM. The jelly ignores
 * gravity, bounces off terrain and moves through its navigator, whose steering configuration and
 * maxSpeed the states replace on entry. On non-clients it starts in DocileJellyWander, with
 * DocileJellyGlobalShock as the global state. The attack state pursues the most hated target and
 * drops into the dazed state when the target comes within dazedRange or the jelly spends 0.75 s in
 * terrain contact. The dazed state wanders erratically for dazedTime seconds and then returns to
 * wander or attack.
 */
using System;
using System.Linq;
using UnityEngine;
using Lidgren.Network;

namespace Frontiers
{
    [Factory("Creatures", "DocileJelly")]
    public class DocileJelly : BaseCreature
    {
        public TraceResult lastTrace;

        /// <summary>
        /// While true, BlinkerToggle fades the light with the animation and switches it off when
        /// blinkTime expires.
        /// </summary>
        public bool blinkerOn = false; //is the blinker animation playing
        public bool friendlyBlink = false;
        
        /// <summary>
        /// Seconds of terrain contact accumulated by DocileJellyAttack; it is reset only when that
        /// state is entered.
        /// </summary>
        public float wallGrindTime = 0;
        // DocileJelly Behavior
        public float dazedTime;//The time spent Dazed in seconds.
        public float dazedRange;//If the player gets too close
        //Timers
        public Timer applyEffectTimer = new Timer(4);
        /// <summary>
        /// Set to dazedTime on each entry to DocileJellyDazed, so the 1.5 here is only an initial
        /// value.
        /// </summary>
        public Timer dazedTimer = new Timer(1.5);
        public Timer blinkTime = new Timer(8);

        //Speeds
        public Vector2 dazedSpeedRange = Vector2.zero; //The jelly's speed range when he is Dazed.
        /// <summary>
        /// x and y hold the lower and upper bounds passed to rand.Range; CustomTangibleLoad fills
        /// both ranges.
        /// </summary>
        public Vector2 pursuteSpeedRange = Vector2.zero; // The jelly's speed range when he is pursuing
        
        //Sounds
        public string effectUsed = string.Empty;
        public Timer soundCoolDown = new Timer(1.0f);
        /// <summary>
        /// Re-set after each fly sound to a random interval drawn by rand.Next(1, 5).
        /// </summary>
        public Timer flySoundCoolDown = new Timer(2.0f);
		
		public override void BaseCreature_OnInit()
		{
			// Movement goes through the navigator's steering, and with ignoreGravity set below,
			// nothing pulls the jelly down.
			scriptedEntity.useNaviator = true;
            targetEntityTypeID = (int)EntityType.Player;
            targetFactionID = (int)Faction.Player;
            scriptedEntity.mask = CollisionType.B;
            scriptedEntity.checkAgaints = CollisionType.Both;
            scriptedEntity.bounciness = 2f;
            scriptedEntity.minBouceVelocity = 1f;

            //particle effect hue adjust
            ((Creature)scriptedEntity).SetHue(scriptedEntity.random.Range(0.01f, 0.9f));
            scriptedEntity.ignoreGravity = true;
			// Only a non-client runs the state machine.
			if (!gc.net.IsClient)
			{
                this.FSM.ChangeState(DocileJellyWander.i);
                this.FSM.SetGlobalState(DocileJellyGlobalShock.i);
			}
            CustomTangibleLoad();
            // This mass and the 2-unit maxSpeed hold until a state's doEnter draws a new maxSpeed.
            scriptedEntity.nav.mass = 5f;
            scriptedEntity.nav.maxSpeed = 2f;
			
		}
		
		public override void BaseCreature_Update()
		{
            BlinkerToggle();
            if (flySoundCoolDown.expired())
            {
                PlaySound("DocileJellyFly", true);
                flySoundCoolDown.set(rand.Next(1,5));
            }
			base.BaseCreature_Update ();
		}

        /// <summary>
        /// Just contains the blinker animation code
        /// </summary>
        public void BlinkerToggle()
        {
            if (blinkerOn)
            {
                // Fraction of the animation played so far; the light falls from 1 at frame 0. For
                // example, frame 3 of an 8-frame sequence gives 1 - 3/8 = 0.625, at radius 5.
                float currentFrame = (float)scriptedEntity.currentAnim.frame / (float)scriptedEntity.currentAnim.sequence.Length;
                SetLight((1 - currentFrame), 5f);
                if (blinkTime.expired())
                {
                    SetLight(0, 0);
                    blinkerOn = false;
                }
            }
        }
        /// <summary>
        /// Grab the following Tangibles that were set from level placement;
        /// This will allow you to reuse Docile Jelly objects, without it always being the exact same ability
        /// </summary>
        public void CustomTangibleLoad()
        {
            // Defaults are dazed speed 4 to 10, dazed time 1.5 s, pursuit speed 5 to 9, status
            // effect "Venomous" and dazed range 10.
            this.CreatureData.customData.getVector2("DazedSpeedRange", out dazedSpeedRange, new Vector2(4.0f, 10.0f));
            this.CreatureData.customData.getFloat("DazedTime", out dazedTime, 1.5f);
            this.CreatureData.customData.getVector2("PursuitSpeedRange", out pursuteSpeedRange, new Vector2(5.0f, 9.0f));
            this.CreatureData.customData.getString("StatusEffect", out effectUsed, "Venomous");
            this.CreatureData.customData.getFloat("DazedRange", out dazedRange, 10.0f);
        }
		
    }

    public class DocileJellyAttack : FState<BaseCreature>
    {
        public static DocileJellyAttack i = new DocileJellyAttack();
        
        public void doEnter(FSM<BaseCreature> fsm, DocileJelly jelly)
        {
            
            // Installs a wander-only configuration first. UpdatePursuit then replaces it with one
            // that adds pursuit, but only for an EoSEntity target, so any other target leaves the
            // jelly just wandering.
            fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration()
            {
                wanderRadius = 10f,
                wanderDistance = 1f,
                wanderJitter = 0.25f,
                wanderPower = 1f,
    
            });

            UpdatePursuit(fsm, jelly.MostHated);
            // Speed is drawn once per entry from pursuteSpeedRange.
            fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Range(jelly.pursuteSpeedRange.x, jelly.pursuteSpeedRange.y);
            jelly.wallGrindTime = 0;
            jelly.SetAnimation("Capturing");
        }

        public void OnHateChange(FSM<BaseCreature> fsm, DocileJelly jelly, IAggroTarget oldTarget, IAggroTarget newTarget)
        {
            // A new target updates the pursuit without re-entering the state, so speed and
            // wallGrindTime stay as they were.
            if (newTarget != null)
                UpdatePursuit(fsm, newTarget);
            else
                fsm.ChangeState(DocileJellyWander.i);
        }

        public void collideTerrain(FSM<BaseCreature> fsm, DocileJelly jelly, TraceResult trace)
        {
            jelly.lastTrace = trace;
        }

        /// <summary>
        /// With the default dazedRange of 10, a target 8 units away triggers the daze at once. When
        /// the daze ends, LastState is this attack state, so a target still in range sends the
        /// jelly straight back into daze.
        /// </summary>
        public void doExecute(FSM<BaseCreature> fsm, DocileJelly jelly)
        {
            //If MostHated is currenty being targeted and is within dazedDistance
            if(jelly.MostHated != null)
                if(jelly.dazedRange > Vector2.Distance(jelly.MostHated.GetPosition(), jelly.scriptedEntity.GetPosition()))
                    fsm.ChangeState(DocileJellyDazed.i);
            //if Jelly bounces off a wall
            if (jelly.lastTrace.collision.x || jelly.lastTrace.collision.y)
            {
                // wallGrindTime is not reset when contact ends, so separate contacts add up until
                // the state is entered again.
                jelly.wallGrindTime += gc.system.tick;
                if (jelly.wallGrindTime >= 0.75f)
                {
                    fsm.ChangeState(DocileJellyDazed.i);
                }
            }
        }

        //UpdatePursuit 
        private void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target)
        {
            // Only an EoSEntity target provides a nav to pursue; other IAggroTarget types leave
            // the configuration unchanged.
            if (target is EoSEntity)
            {
                EoSEntity entityTarget = (EoSEntity)target as EoSEntity;
                fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration()
                {
                    pursuitNav = entityTarget.nav,
                    pursuitPower = 10f,
                    wanderRadius = 10f,
                    wanderDistance = 1f,
                    wanderJitter = 0.25f,
                    wanderPower = 1f,
        
                });
            }
        }
    }

    public class DocileJellyDazed : FState<BaseCreature>
    {
        public static DocileJellyDazed i = new DocileJellyDazed();

        public void doEnter(FSM<BaseCreature> fsm, DocileJelly jelly)
        {
            // Wider and jerkier wandering than in attack: jitter 0.7 against 0.25, and power 5
            // against 1.
            fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration()
            {
                wanderRadius = 14f,
                wanderDistance = 1.2f,
                wanderJitter = 0.7f,
                wanderPower = 5f,
            });
            fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Range(jelly.dazedSpeedRange.x, jelly.dazedSpeedRange.y);
            // The daze lasts dazedTime from the placement data, 1.5 s by default.
            jelly.dazedTimer.set(jelly.dazedTime);
        }

        public void doExecute(FSM<BaseCreature> fsm, DocileJelly jelly)
        {
            if (jelly.dazedTimer.expired())
            {
                // Returns to wander only when the state before the daze was wander; any other
                // previous state, attack included, resumes the attack.
                if (fsm.LastState == DocileJellyWander.i)
                {
                    fsm.ChangeState(DocileJellyWander.i);
                }
                else
                {
                    fsm.ChangeState(DocileJellyAttack.i);
                }
            }
        }
    }
 
}
