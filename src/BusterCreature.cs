/*
 * Drives an enemy creature that stays near where it spawned and chats stock lines to its target.
 * It can start a configured conversation when checked, activated or aggroed, and it fires leading
 * laser projectiles at its most-hated target. BaseCreature_OnInit reads its settings from the
 * entity's custom data and puts the state machine in BusterCreatureWander, but only off-client.
 * After that, hate changes switch between Wander and CombatMode, and CombatMode calls Fire each
 * time fireTimer expires. The chat timer runs on every peer, while leashing, state changes and
 * firing are skipped on clients.
 */
using UnityEngine;

[Factory("Creatures", "BusterCreature")]
public class BusterCreature : BaseCreature
{
    public Vector2 startPosition = Vector2.zero;

    /// <summary>
    /// These flags hold strings, and later code only compares them against the literal "true", so
    /// any other value, including the "false" default, turns that trigger off.
    /// </summary>
    public string ON_ACTIVATE = string.Empty;
    public string ON_AGGRO = string.Empty;
    public string ON_CHECK = string.Empty;
    public string conversationGUID = string.Empty;
    public string faceAggroTarget = string.Empty;

    public TraceResult lastTrace;
    public Timer jumpTimer = new Timer(1.5f);
    public Timer jumpSoundCoolDown = new Timer(1.2f);
    public Timer attackSound = new Timer(1.5f);
    public Timer footstepTimer = new Timer(0.2f);
    public float wallGrindTime = 0f;
    public float speedVariation = 0f;

    public float CHASE_SPEED;
    public float WANDER_SPEED;


    public bool lastDirection = false;
    public bool hasJumped;

    public bool phaseOne = false;
    public bool phaseTwo = false;

    AnimationEffect convIcon = null;

    private Timer chatTimer = new Timer(6f);

	private int chatCounter = 0;
    public Timer fireTimer = new Timer(1.5f);
    float projectileSpeed = 20f;
    private string projectileGUID = "PE_laser01";

    /// <summary>
    /// Records the spawn position in startPosition, which BaseCreature_Update uses as its leash
    /// point, and makes the entity ignore damage and target the player faction.
    /// </summary>
    public override void BaseCreature_OnInit()
	{

        targetFactionID = Faction.Player;
        scriptedEntity.factionID = Faction.Enemy;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        startPosition = scriptedEntity.pos;
        scriptedEntity.useNaviator = true;

        scriptedEntity.nav.SetConfiguration(new SteeringConfiguration
        {
            wanderPower = 0.25f,
        });

        scriptedEntity.nav.maxSpeed = 1;
        scriptedEntity.maxVel = CreatureData.maxVel;

        faceMostHated = false;
        scriptedEntity.nearEntityRange = 20;
        scriptedEntity.ignoreDamage = true;


		TangibleData td = CreatureData;

        // When a key is absent from custom data the getter returns false, and a fixed default is
        // used instead, so wander speed becomes 10.
        if (!scriptedEntity.data.customData.getFloat("wander_speed", out WANDER_SPEED, WANDER_SPEED))
            WANDER_SPEED = 10f;

        if (!scriptedEntity.data.customData.getString("on_activate", out ON_ACTIVATE, ON_ACTIVATE))
            ON_ACTIVATE = "false";

        if (!scriptedEntity.data.customData.getString("on_aggro", out ON_AGGRO, ON_AGGRO))
            ON_AGGRO = "false";

        if (!scriptedEntity.data.customData.getString("on_check", out ON_CHECK, ON_CHECK))
            ON_CHECK = "false";

        if (!scriptedEntity.data.customData.getString("conversation", out conversationGUID, conversationGUID))
            conversationGUID = string.Empty;

        if (!scriptedEntity.data.customData.getString("face_aggro_target", out faceAggroTarget, faceAggroTarget))
            faceAggroTarget = "true";

		
		SetAnimation ("Idle");

		if(faceAggroTarget == "false"){
			faceMostHated = false;
		}
		
		// Only the authoritative side picks the initial state, so clients never run state
		// transitions for this creature.
		if(!gc.net.IsClient){
			FSM.ChangeState( BusterCreatureWander.i);
		}

        // A question-mark emoticon placed one body height above the origin marks creatures that
        // have a conversation, and the null check keeps a second init from adding it twice.
        if (conversationGUID != string.Empty && convIcon == null)
        {
            convIcon = new AnimationEffect(0, -scriptedEntity.size.y, "EmoticonQuestion", 32, 32, 0.11f, Animation.ToFrom(0, 0), true);
            scriptedEntity.effects.addEffect(EffectDepth.Last, convIcon);
        }


	}


    /// <summary>
    /// Starts a conversation only when the checker is a player-faction entity whose type is Player
    /// and on_check is "true".
    /// </summary>
    public override void BaseCreature_OnCheck(Entity other)
    {
        if (other.factionID == Faction.Player)
        {
            if (ON_CHECK == "true")
            {
                if (other.entityTypeID == (byte)EntityType.Player)
                {
                    StartConversation((PlayerEntity)other);
                }
            }
        }
    }


    /// <summary>
    /// Activation runs only off-client and needs on_activate "true" plus a conversation GUID, and
    /// the event is looked up by the truncated integer tile position.
    /// </summary>
    protected override void BaseCreature_OnActivated(PlayerEntity activator)
    {
        if (gc.net.IsClient)
            return;

        if (ON_ACTIVATE == "true" && conversationGUID != string.Empty)
        {
            //check if the game has started
            PredefinedEvent evt = scriptedEntity.EOSWorld.predefinedEventManager.GetPredefinedEvent((int)scriptedEntity.pos.x, (int)scriptedEntity.pos.y);

            // Only stage index 1 opens the conversation; other stages ignore the activation.
            if (evt.GetStageIndex() == 1)
                StartConversation(activator);
        }

    }
	
	public override void BaseCreature_Update(){

		
		// The chat timer is checked before the client early return, so clients also run DoChat and
		// show the lines locally.
		if (chatTimer.expired()) {
			chatTimer.reset();
			DoChat();
		}
		
		if(gc.net.IsClient)
			return;

        Vector2 dir = startPosition;
        // Leash check: more than 2 units from start means a squared distance above 4, for example
        // 3 units gives 9, and then the wander target, facing and velocity are all set to the unit
        // vector back toward start.
        if ((dir - scriptedEntity.pos).sqrMagnitude > 4f)
        {
            
            scriptedEntity.nav.steering.wanderTarget = (dir - scriptedEntity.pos).normalized;
            scriptedEntity.nav.forward = scriptedEntity.nav.steering.wanderTarget;
            scriptedEntity.nav.velocity = scriptedEntity.nav.steering.wanderTarget;

        }


            // Vertical wander is damped to 66% every frame, whether or not the leash applied.
            scriptedEntity.nav.steering.wanderTarget.y *= 0.66f;

		// The sprite is flipped while the creature faces right, meaning forward.x is above 0.
		if(scriptedEntity.currentAnim != null)
	        scriptedEntity.currentAnim.flipX = scriptedEntity.nav.forward.x > 0;

        // Reasserted every frame so the creature stays in the enemy faction whatever else changes
        // it.
        scriptedEntity.factionID = Faction.Enemy;
	}


    public override void BaseCreature_OnHateChange(IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        // Losing a target (null) does nothing here, and the state machine handles the return to
        // Wander.
        if (newTarget == null)
            return;

        //start conversation
        if (newTarget.GetEoSEntity().entityTypeID == (byte)EntityType.Player)
        {
			Entity player = newTarget.GetEoSEntity();
			
			 if (ON_AGGRO == "true" && conversationGUID != string.Empty)
            {
               StartConversation((PlayerEntity)player);
            }
        }



    }


    /// <summary>
    /// Overwrites only the vertical velocity with the negated power, keeping the horizontal
    /// velocity.
    /// </summary>
    public void forceJump(int jumpPower)
    {

        scriptedEntity.vel.y = -jumpPower;

    }

    /// <summary>
    /// Resolves the conversation by GUID from the tangible database and starts it between the
    /// player and this entity.
    /// </summary>
    public void StartConversation(PlayerEntity _player)
    {
        ConversationData convo = EGame.i.getDatabase().getTangible<ConversationData>(conversationGUID);
        Conversation.Start(convo, _player, scriptedEntity, null);

    }
	
	private void DoChat(){

		PredefinedEvent evt = scriptedEntity.EOSWorld.predefinedEventManager.GetPredefinedEvent((int)scriptedEntity.pos.x, (int)scriptedEntity.pos.y);

		// Once the nearby predefined event is past stage 0, chat is stopped by setting the timer
		// to 100000.
		if(evt.GetStageIndex() >0){
			chatTimer.set(100000);
			return;
        }

        if (MostHated == null)
            return;
		
		// The counter cycles 1 to 8, and cases 3, 6 and 8 say nothing, so lines are spaced out;
		// after 8 the next call goes 9 and resets to 1.
		chatCounter ++;
		if(chatCounter > 8)
			chatCounter = 1;
		
		switch(chatCounter){
		
		case 1:
			scriptedEntity.Chat.Speak("Hey there!");
			break;
		case 2:
			scriptedEntity.Chat.Speak("You're looking better!");
			break;
		case 4:
			scriptedEntity.Chat.Speak("I still love your outfit!");
			break;
		case 5:
			scriptedEntity.Chat.Speak("Dwellers everywhere...");
			break;
		case 7:
			scriptedEntity.Chat.Speak("A true Adventurer!");
			break;
		}
	}

    public void Fire()
    {
        // Fires only at non-player targets, and only while a player is among nearEntities.
        if (MostHated == null)
            return;

        if (MostHated.GetEoSEntity() == null)
            return;

        if (MostHated.GetEoSEntity().entityTypeID == (byte)EntityType.Player)
            return;

        bool found = false;
        for (int i = 0; i < scriptedEntity.nearEntities.Length ; i++)
        {
            // nearEntities is treated as filled from the front, so the scan stops at the first
            // empty slot.
            if (scriptedEntity.nearEntities[i] == null)
                break;

            if (scriptedEntity.nearEntities[i].entityTypeID == (byte)EntityType.Player)
            {
                found = true;
                break;
            }
        }

        if (found == false)
            return;



        EoSEntity target = MostHated.GetEoSEntity();

        Vector2 offset = new Vector2(0f, -2f);


        // The muzzle offset is (0,-2) when the target is to the right and (-2,-2) when it is to
        // the left.
        if (target.pos.x > scriptedEntity.pos.x)
        {
            offset.x = 0f;
        }
        else
        {
            offset.x = -2f;
        }


        float distToTarget = Vector2.Distance(scriptedEntity.pos + scriptedEntity.size / 2f, target.pos + target.size / 2f);
        // Lead aim: with a distance of 10 between centres and a speed of 20, time is 0.5, so the
        // aim point is the target centre plus half its velocity.
        float time = distToTarget / projectileSpeed;

        Vector2 lead = (target.pos + target.size / 2f) + (target.vel * time);

        Vector2 origin = scriptedEntity.pos + scriptedEntity.size / 2f + offset;

        Vector2 direction = lead - (origin);

        Vector2 normDir = direction.normalized;
        

        selectedAttackDamage = 15;

        ProjectileConfig config = new ProjectileConfig
        {
            position = origin,
            muzzleForward = normDir * projectileSpeed,
            fireSpeed = 40f,
            maxLifeTime = 3.0f,
            brightness = 0.78f,
            lightRadius = 3f,
            damageRange = 2
        };

        config.maxLifeTime = 3f;


        // The fetched projectile data is set to collide with both collision types before firing.
        ProjectileData PD = EGame.i.getDatabase().getTangible<ProjectileData>(projectileGUID);
        PD.checkAgianst = CollisionType.Both;
        PD.mask = CollisionType.Both;



        FireProjectile(PD,config);

    }
}

/// <summary>
/// Combat state: fires whenever fireTimer expires and falls back to Wander once there is no hated
/// target.
/// </summary>
public class BusterCreatureCombatMode : FState<BaseCreature>
{
    public static BusterCreatureCombatMode i = new BusterCreatureCombatMode();

    public void doEnter(FSM<BaseCreature> fsm, BusterCreature _entity)
    {

		_entity.SetAnimation("Run");
        
    }

    public void doExecute(FSM<BaseCreature> fsm, BusterCreature _entity)
    {
        if (_entity.fireTimer.expired())
        {
            // A timer expiry with no target switches state without resetting the timer.
            if(_entity.MostHated==null)
            {
                fsm.ChangeState(BusterCreatureWander.i);
            }
            else{
                _entity.fireTimer.reset();
                _entity.Fire();
            }
        }



    }


    public void OnHateChange(FSM<BaseCreature> fsm, BusterCreature _entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {

        if (newTarget == null)
        {
            fsm.ChangeState(BusterCreatureWander.i);
        }
    }
}


/// <summary>
/// Idle state that does nothing each tick and moves to CombatMode as soon as any hate target
/// appears.
/// </summary>
public class BusterCreatureWander : FState<BaseCreature>
{
    public static BusterCreatureWander i = new BusterCreatureWander();

    public void doEnter(FSM<BaseCreature> fsm, BusterCreature _entity)
    {
		_entity.SetAnimation("Idle");


    }

    public void doExecute(FSM<BaseCreature> fsm, BusterCreature _entity)
    {
    }


    public void OnHateChange(FSM<BaseCreature> fsm, BusterCreature _entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null)
        {
            fsm.ChangeState(BusterCreatureCombatMode.i);
        }

    }
}
