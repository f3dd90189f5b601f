/*
 * Scripts a stationary boss creature that fires level shots at its most hated foe and talks as a
 * nearby predefined event moves through its stages. Init sets its faction, target faction,
 * collision, movement limits and random facing, and loads the projectile data and an optional
 * conversation id from custom data. Each update picks the idle or attack animation, fires when the
 * fire timer runs out while a foe exists, and then runs the chat timer. Player activation starts
 * the conversation only if an id was loaded.
 */
using UnityEngine;

[Factory("Creatures", "TurkMiniBoss")]
public class TurkMiniBoss : BaseCreature
{
    public ProjectileData pData;
    /// <summary>
    /// Counts chat timer ticks within the current event stage; DoChat resets it to 1 whenever the
    /// stage changes.
    /// </summary>
    int chatIndex = 0;
    int lastStage = 0;
    /// <summary>
    /// Y position recorded when a stage's first line is spoken; DoChat later compares against it
    /// and sets it to -1 once the greeting has played.
    /// </summary>
    float startingY = 0;

    public Timer fireTimer = new Timer(0.528);
    public Timer chatTimer = new Timer(2);
    /// <summary>
    /// An empty string means no conversation, and activation does nothing.
    /// </summary>
    public string conversationGUID = string.Empty;


    public TurkMiniBoss() : base()
    {

    }

    public override void BaseCreature_OnInit()
    {
        scriptedEntity.factionID = 1;
        targetFactionID = 2;
        // Only entities within this range are near entities.
        scriptedEntity.nearEntityRange = 8;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.gravityFactor = 1.0f;
        scriptedEntity.maxVel = new Vector2(8.0f, 20.0f);
        SetAnimation("robotIdle");
        // Picks a starting facing of 1 or -1 with even odds.
        int direction = (rand.NextDouble() > 0.5) ? 1 : -1;
        UpdateDirection(direction);
        faceMostHated = true;
        pData = EGame.i.getDatabase().getTangible<ProjectileData>("dyna.sci.mill.1#39ba1ca1aebf4849ae5aeaf3c19c53d4");
        scriptedEntity.ignoreDamage = true;

        // If the lookup fails, the id is cleared to empty, which turns off conversations on
        // activation.
        if (!this.scriptedEntity.data.customData.getString("esuu.fs.cn.c.m.btm.conversation", out this.conversationGUID, this.conversationGUID))
        {
            this.conversationGUID = string.Empty;
        }
    }

    public override void BaseCreature_Update()
    {
        // With no foe the creature shows idle and neither fires nor rewinds; with one it holds the
        // attack animation and fires each time the fire timer runs out.
        if (MostHated == null)
        {
            if (scriptedEntity.currentAnim != scriptedEntity.anims["robotIdle"])
            {
                scriptedEntity.currentAnim = scriptedEntity.anims["robotIdle"];
            }
        }
        else
        {
            if (scriptedEntity.currentAnim != scriptedEntity.anims["robotAttack"])
            {
                scriptedEntity.currentAnim = scriptedEntity.anims["robotAttack"];
            }

            if (fireTimer.expired())
            {
                fireTimer.reset();
                MortarFire();
            }
        }


        // Runs whether or not a foe exists.
        DoChat();
    }

    public override void BaseCreature_OnStandingStateChange(bool newStandingState)
    {
        // The sound plays only when the state changes to standing, not when it stops.
        if (newStandingState == true)
        {
            PlaySound("esuu.sfx.uw.lb.as1", true);
        }
    }

    public void MortarFire()
    {
        if (MostHated == null)
        {
            return;
        }

        // Spawns 0.5 below the creature's position and 1 unit to the side of the foe.
        Vector2 SpawnPoint = scriptedEntity.pos;
        SpawnPoint.y -= 0.5f;

        if (mostHated.GetPosition().x > scriptedEntity.pos.x)
        {
            SpawnPoint.x++;
        }
        else
        {
            SpawnPoint.x--;
        }
        // Direction comes from the sprite's flip state: flipped fires toward +x, otherwise toward
        // -x, with no vertical part.
        Vector2 forward = new Vector2(scriptedEntity.currentAnim.flipX ? 1 : -1, 0);
        ProjectileConfig conf = new ProjectileConfig()
        {
            position = SpawnPoint,
            muzzleForward = forward.normalized,
            fireSpeed = 25f,
            maxLifeTime = 4f,
            brightness = 0.23f,
            lightRadius = 5f
        };
        pData.mask = CollisionType.Both;
        pData.checkAgianst = CollisionType.Both;
        // The faction is set to 1 again just before each shot.
        scriptedEntity.factionID = 1;
        this.FireProjectile(pData, conf);
    }

    protected override void BaseCreature_OnActivated(PlayerEntity activator)
    {
        if (this.conversationGUID != string.Empty)
        {
            this.StartConversation(activator);
        }
    }

    public void StartConversation(PlayerEntity _player)
    {

        ConversationData cData = EGame.i.getDatabase().getTangible<ConversationData>(this.conversationGUID);
        Conversation.Start(cData, _player, this.scriptedEntity);

    }


    void DoChat()
    {
        // One step per chat timer period: advance the line counter, then speak based on the event
        // found at the creature's position.
        if (chatTimer.expired() == true)
        {
            chatTimer.reset();
            chatIndex++;

            PredefinedEvent pe = scriptedEntity.EOSWorld.predefinedEventManager.GetPredefinedEvent((int) scriptedEntity.pos.x, (int) scriptedEntity.pos.y);
            // After the event is complete, staged lines stop. A single greeting may still play
            // once the creature has moved more than 0.5 above the recorded startingY; that needs a
            // positive startingY, and setting it to -1 afterwards stops it from repeating.
            if (pe != null && pe.IsComplete() == true)
            {
                if (this.startingY > 0.0f && this.scriptedEntity.pos.y > this.startingY && Mathf.Abs(this.scriptedEntity.pos.y - this.startingY) > 0.5f)
                {
                    this.startingY = -1;
                    this.scriptedEntity.Chat.Speak("DELAYED_HI!");
                }
                return;
            }

            // Without an event the stage is 0, which no case handles, so nothing is said.
            int stageIndex = 0;
            if (pe != null)
            {
                stageIndex = pe.GetStageIndex();
            }

            // A new stage restarts the counter at 1, so its first line is spoken on this same
            // tick. Example: in stage 1, tick one says the flare line and records Y, tick two says
            // the next line, and later ticks say nothing.
            if (stageIndex != lastStage)
            {
                lastStage = stageIndex;
                chatIndex = 1;
            }

            switch (stageIndex)
            {
                case 1:
                    switch (chatIndex)
                    {
                        case 1:
                            this.startingY = scriptedEntity.pos.y;
                            scriptedEntity.Chat.Speak("DELAYED_FLARE_STAGE1");
                            break;
                        case 2:
                            scriptedEntity.Chat.Speak("DELAYED_POINTLESS");
                            break;
                        default:
                            break;
                    }

                    break;
                case 2:
                    switch (chatIndex)
                    {
                        case 1:
                            this.startingY = scriptedEntity.pos.y;
                            scriptedEntity.Chat.Speak("DELAYED_FLARE_STAGE2");
                            break;
                        case 2:
                            scriptedEntity.Chat.Speak("DELAYED_GEIGER");
                            break;
                        default:
                            break;
                    }
                    break;
                case 3:
                    switch (chatIndex)
                    {
                        case 1:
                            this.startingY = scriptedEntity.pos.y;
                            scriptedEntity.Chat.Speak("DELAYED_FLARE_STAGE3");
                            break;
                        case 2:
                            scriptedEntity.Chat.Speak("DELAYED_ANNOUNCE");
                            break;
                        default:
                            break;
                    }
                    break;
                case 4:
                    switch (chatIndex)
                    {
                        case 1:
                            this.startingY = scriptedEntity.pos.y;
                            scriptedEntity.Chat.Speak("DELAYED_FLARE_STAGE4");
                            break;
                        // Stage 4 has no line for tick 2 or 3; its second line comes on the fourth
                        // tick of the stage.
                        case 4:
                            scriptedEntity.Chat.Speak("DELAYED_NEVER");
                            break;
                        default:
                            break;
                    }
                    break;
            }
        }
    }

}
