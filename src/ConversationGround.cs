/*
 * Sets up a creature that can start a conversation with a player, configured from its entity's
 * custom data. Initialisation reads speeds, trigger flags, the conversation GUID and a damage
 * flag, puts the creature in the wander state unless running as a client, and adds a floating icon
 * when a GUID is present. Activation, check contacts and aggro each start the conversation through
 * StartConversation when their flag allows it and the entity's custom data lacks a particular key.
 */
using UnityEngine;
using Jurassic;
using Jurassic.Library;

[FactoryAttribute("Creatures", "ConversationGround")]
public class ConversationGround : BaseCreature
{
	/// <summary>
	/// Wall checking hit responce.
	/// </summary>
	public TraceResult lastTrace;

	/// <summary>
	/// Amount of time bumping in to the wall time.
	/// </summary>
	public float wallGrindTime;

	public float speedVariation;

	public float CHASE_SPEED;
	public float WANDER_SPEED;

	/// <summary>
	/// The direction the last machine moved if he had to stop chasing.
	/// </summary>
	public bool lastDirection;

	public bool hasJumped;

	public Timer jumpTimer = new Timer(1.5f);
	public Timer jumpSoundCoolDown = new Timer(1.2f);
	public Timer attackSound = new Timer(1.5f);
    public Timer footstepTimer = new Timer(0.2f);

    AnimationEffect convIcon = null;

    /// <summary>
    /// The three trigger fields default to one fixed value and start a conversation only when they
    /// hold a second fixed value, the same one faceAggroTarget defaults to.
    /// </summary>
    public string ON_ACTIVATE = string.Empty;
    public string ON_AGGRO = string.Empty;
    public string ON_CHECK = string.Empty;

    public string conversationGUID = string.Empty;
    public string faceAggroTarget = string.Empty;

	public override void BaseCreature_OnInit()
	{
		this.targetFactionID = 1;

		this.scriptedEntity.factionID = 1;
		this.scriptedEntity.mask = CollisionType.B;
		this.scriptedEntity.checkAgaints = CollisionType.Both;
		this.scriptedEntity.gravityFactor = 1f;
		this.scriptedEntity.maxVel = this.CreatureData.maxVel;

		faceMostHated = true;

		TangibleData data = this.CreatureData;

        // Each custom-data read falls back to a default when it reports failure; WANDER_SPEED, for
        // example, becomes 10.
        if (!this.scriptedEntity.data.customData.getFloat(f.S.A.jn(-1639514257), out WANDER_SPEED, WANDER_SPEED))
        {
            WANDER_SPEED = 10.0f;
        }

        if (!this.scriptedEntity.data.customData.getString(f.S.A.jn(-1639514278), out this.ON_ACTIVATE, this.ON_ACTIVATE))
        {
            this.ON_ACTIVATE = f.S.A.jn(-1639514296);
        }

        if (!this.scriptedEntity.data.customData.getString(f.S.A.jn(-1639514180), out this.ON_AGGRO, this.ON_AGGRO))
        {
            this.ON_AGGRO = f.S.A.jn(-1639514296);
        }

        if (!this.scriptedEntity.data.customData.getString(f.S.A.jn(-1639514193), out this.ON_CHECK, this.ON_CHECK))
        {
            this.ON_CHECK = f.S.A.jn(-1639514296);
        }

        if (!this.scriptedEntity.data.customData.getString(f.S.A.jn(-1639514210), out this.conversationGUID, this.conversationGUID))
        {
            this.conversationGUID = string.Empty;
        }

        if (!this.scriptedEntity.data.customData.getString(f.S.A.jn(-1639514231), out this.faceAggroTarget, this.faceAggroTarget))
        {
            this.faceAggroTarget = f.S.A.jn(-1639519470);
        }

        // ignoreDamage is false only when the custom value equals the trigger fields' default
        // value; any other value, including a missing key, leaves damage ignored.
        string ignoreDamage = string.Empty;
        this.scriptedEntity.data.customData.getString(f.S.A.jn(-1639524789), out ignoreDamage, string.Empty);
        if (ignoreDamage == f.S.A.jn(-1639514296) )
        {
            this.scriptedEntity.ignoreDamage = false;
        }
        else
        {
            this.scriptedEntity.ignoreDamage = true;
        }

		this.SetAnimation(f.S.A.jn(-1639519566));

        if (this.faceAggroTarget == f.S.A.jn(-1639514296) )
        {
            faceMostHated = false;
        }

        // Only a non-client instance enters the wander state.
        if (!gc.net.IsClient)
        {
            //start as wander AI
            this.FSM.ChangeState(ConversationCreatureWander.i);
        }

        //set this ground up as a quest-giver creature
        if( conversationGUID != string.Empty && convIcon == null)
        {
            // The convIcon null check stops a repeated init from adding a second icon.
            convIcon = new AnimationEffect(
                0.0f, -scriptedEntity.size.y,
                f.S.A.jn(-1639514141),
                32, 32, 0.11f,
                Animation.ToFrom(0, 0),
                true);

            scriptedEntity.effects.addEffect(EffectDepth.Last, convIcon);
		}
	}

    public override void BaseCreature_OnCheck(Entity other)
    {
        // Contact starts a conversation only for player entities in faction 1, and only when
        // ON_CHECK is enabled.
        if (other.factionID == 1 && ON_CHECK == f.S.A.jn(-1639519470) && other.entityTypeID == (byte)EntityType.Player
            && conversationGUID != string.Empty && !scriptedEntity.customData._data.ContainsKey(f.S.A.jn(-1639524698)))
        {
            StartConversation((PlayerEntity)other);
        }
    }
    protected override void BaseCreature_OnActivated(PlayerEntity activator)
    {
        // On a client, activations by any player other than the local one are ignored here.
        if (gc.net.IsClient && activator != EGame.i.getLocalPlayer())
            return;

        if (ON_ACTIVATE == f.S.A.jn(-1639519470) && conversationGUID != string.Empty
            && !scriptedEntity.customData._data.ContainsKey(f.S.A.jn(-1639524698)))
        {
            StartConversation(activator);
        }
    }

	public override void BaseCreature_Update ()
	{
        if (convIcon != null)
        {
            // The icon is re-placed each frame from the entity's current size and offset, so it
            // follows size changes.
            convIcon.pos = new Vector2( 
                scriptedEntity.size.x * 0.5f + scriptedEntity.offset.x * 0.5f + 0.5f,
                scriptedEntity.size.y * 0.5f + scriptedEntity.offset.y - 1f);
        }
		
		base.BaseCreature_Update();
	}

    public override void BaseCreature_OnHateChange(IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        // A cleared target does nothing; only a switch to a player can start the conversation.
        if (newTarget == null)
        {
            return;
        }
        
        if (newTarget.GetEoSEntity().entityTypeID == (byte)EntityType.Player)
        {
            Entity playerEntity = newTarget.GetEoSEntity();

            if (ON_AGGRO == f.S.A.jn(-1639519470) && conversationGUID != string.Empty
                && !scriptedEntity.customData._data.ContainsKey(f.S.A.jn(-1639524698)))
            {
                StartConversation( (PlayerEntity)playerEntity );
            }
        }
    }

    public void forceJump(int jumpPower)
    {
        // This overwrites the vertical velocity rather than adding to it.
        scriptedEntity.vel.y = -jumpPower;
	}

    public void StartConversation(PlayerEntity _player)
    {
        // Conversation.Start receives the entity itself as the converser.
        ConversationData convoData = EGame.i.getDatabase().getTangible<ConversationData>(conversationGUID);
        Conversation.Start(convoData, _player, scriptedEntity, null);
    }
}
