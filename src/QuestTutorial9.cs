/*
 * Runs a shooting tutorial step. The server spawns three static, three ground and three flying
 * target creatures once per script instance. Kill events raise the goal in customData to 3, 5 and
 * 7 as each group's kill count reaches its spawn array's length. GoalSwitch powers the placeables
 * of the current stage according to the owner's height, and redraws the goal list on a change or
 * after any kill. OnCheckMarked highlights only the creature type the current stage asks for.
 * SetLastGoal sends each goal as a byte that OnReceiveMessage copies, and goal 7 completes the
 * quest.
 */
using UnityEngine;

[FactoryAttribute("Quests", "TutorialQuest_9")]
public class QuestTutorial9 : QuestScript {
    /// <summary>
    /// Only odd goals are named, and this class's own calls never set goals 2, 4 or 6. Those values
    /// match no case in GoalSwitch, although OnCheckMarked treats each one like the goal below it.
    /// </summary>
    private enum Goal {
        StartTutorial = 0,
        ReadingSign = 1,
        ShootStaticCreature = 3,
        ShootGroundCreature = 5,
        ShootFlyingCreature = 7
    }

    private bool forceGoalUpdate = false;
    private bool spawnedTargets = false;
    /// <summary>
    /// Each array's length is also the number of kills of that creature type needed to finish its
    /// stage: three apiece.
    /// </summary>
    private Vector2[] staticSpawnLocs = new Vector2[]{
        new Vector2(249,16),
        new Vector2(278,21),
        new Vector2(265,32),
    };
    private Vector2[] groundSpawnLocs = new Vector2[]{
        new Vector2(281,51),
        new Vector2(267,51),
        new Vector2(254,51),
    };
    private Vector2[] flyingSpawnLocs = new Vector2[]{
        new Vector2(247,71),
        new Vector2(262,66),
        new Vector2(277,70),
    };
    private string staticCreatureGUID = "bed41500-1ed0-11e5-a645-9d0d4d2bca2b";
    private string groundCreatureGUID = "bed41500-1ed0-11e5-a645-9d0d4d2bca1d";
    private string flyingCreatureGUID = "bed41500-1ed0-11e5-a645-9d0d4d2bca1e";

    /// <summary>
    /// These counters live only in fields, not in customData, and start at zero.
    /// </summary>
    private int staticKilled = 0;
    private int groundKilled = 0;
    private int flyingKilled = 0;

    public int lastGoalCompleted {
        get {
            int rtn = 0;
            customData.get<int>("lastGoalCompleted",out rtn);
            return rtn;
        }
        set { customData.set("lastGoalCompleted",value); }
    }

    public override void OnAdded(Quest quest) {
        if(gc.net.IsClient)
            return;

        GoalSwitch(quest);
    }

    public override void OnLoaded(Quest quest) {
        if(gc.net.IsClient)
            return;

        ReloadRecovery(quest);
        forceGoalUpdate = true;
    }

    /// <summary>
    /// Only creature entities are marked. Goals 1 and 2 mark static targets, 3 and 4 ground
    /// targets, and 5 and 6 flying targets; goal 0 and goal 7 or above mark nothing.
    /// </summary>
    public override bool OnCheckMarked(Quest quest, IEventMarker marker) {
        EoSEntity e = marker as EoSEntity;
        if(e == null)
            return false;
        if(e.entityTypeID != EntityType.Creature)
            return false;

        Creature c = (Creature)e;
        switch(lastGoalCompleted){
        case 1:
        case 2:
            if(c.data.guid == staticCreatureGUID)
                return true;
            else return false;
        case 3:
        case 4:
            if(c.data.guid == groundCreatureGUID)
                return true;
            else return false;
        case 5:
        case 6:
            if(c.data.guid == flyingCreatureGUID)
                return true;
            else return false;
        }

        return false;
    }

    public override void OnUpdate(Quest quest) {
        if(quest.owner.currentWorld == null || quest.owner.currentWorld.worldID <= 3)
            return;
        if(gc.net.IsClient)
            return;

        GoalSwitch(quest);
        // SpawnTargets keeps being called until it gets past its world check once; spawnedTargets
        // then stops further calls.
        if(!spawnedTargets)
            SpawnTargets(quest);

        if(quest.owner.health < quest.owner.maxHealth * 0.75f) {
            quest.owner.ApplyEffect("2de6e1c4-2b79-49d2-b8cd-f888c4cb45da",quest.owner);
        }
    }

    public override bool OnValidateCraft(Quest quest, SchematicData data, int count) {
        // Every craft is refused with a banner.
        BannerTextUIAPI.AddWarningBannerText("This Item Is Locked Until A Future Tutorial");
        return false;
    }

    public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter) {
        Creature c;
        switch(evt) {
        case QuestGameEvent.KilledEntity:
            c = parameter as Creature;
            // Any kill sets the redraw flag, even one that is not a creature. The three GUID
            // checks are separate if statements, and the counters rise regardless of the current
            // goal. For example, the third static kill makes staticKilled 3, which is at least 3,
            // so goal 3 is set.
            forceGoalUpdate = true;
            if(c != null) {
                if(c.data.guid == staticCreatureGUID) {
                    staticKilled++;
                    if(staticKilled >= staticSpawnLocs.Length) {
                        SetLastGoal(quest,3);
                    }
                } if(c.data.guid == groundCreatureGUID) {
                    groundKilled++;
                    if(groundKilled >= groundSpawnLocs.Length) {
                        SetLastGoal(quest,5);
                    }
                } if(c.data.guid == flyingCreatureGUID) {
                    flyingKilled++;
                    if(flyingKilled >= flyingSpawnLocs.Length) {
                        SetLastGoal(quest,7);
                    }
                }
            }
            break;
        }
    }

    private void GoalSwitch(Quest quest) {
        int lastState = lastGoalCompleted;
        if(forceGoalUpdate) {
            if(quest.owner.currentWorld != null && quest.owner.currentWorld.name != "character_creation") {
                forceGoalUpdate = false;
                lastState = -1;
            }
        }

        // Goals 0 and 1 normalise to 1. At goal 3, two placeables are powered only while the owner
        // is below y 36. At goal 5 those two are unpowered and five others are powered below y 81.
        // At goal 7 the five are unpowered and two more are powered.
        switch((Goal)lastGoalCompleted) {
        case Goal.StartTutorial:
        case Goal.ReadingSign:
            SetLastGoal(quest,1);
            break;
        case Goal.ShootStaticCreature:
            if(quest.owner.pos.y < 36) {
                quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93190");
                quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c931a3");
            } else {
                quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93190");
                quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c931a3");
            }
            break;
        case Goal.ShootGroundCreature:
            quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93190");
            quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c931a3");
            if(quest.owner.pos.y < 81) {
                quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93197");
                quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c931a0");
                quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93191");
                quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c931a2");
                quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c931a1");
            } else {
                quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93197");
                quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c931a0");
                quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93191");
                quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c931a2");
                quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c931a1");
            }
            break;
        case Goal.ShootFlyingCreature:
            quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93197");
            quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c931a0");
            quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93191");
            quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c931a2");
            quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c931a1");
            quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93245");
            quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93217");
            break;
        }

        // Rows 0 and 1 both tick at goal 3. The placeables powered here are switched on only on a
        // change or forced redraw, not on every update.
        if(lastState != lastGoalCompleted) {
            quest.SetGoalInfo(0,"Read The Sign To Learn How To Shoot Creatures",lastGoalCompleted >= (int)Goal.ShootStaticCreature);
            quest.SetGoalInfo(1,"Find The Stationary Shooting Target",lastGoalCompleted >= (int)Goal.ShootStaticCreature);
            quest.SetGoalInfo(2,"Find The Targets On The Ground",lastGoalCompleted >= (int)Goal.ShootGroundCreature);
            quest.SetGoalInfo(3,"Shoot The Flying Creatures",lastGoalCompleted >= (int)Goal.ShootFlyingCreature);
            switch((Goal)lastGoalCompleted) {
            case Goal.ShootStaticCreature:
                quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93196");
                break;
            case Goal.ShootGroundCreature:
                quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c931a6");
                quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c931a5");
                break;
            case Goal.ShootFlyingCreature:
                // End Of Quest, Notify Server
                quest.SetState(QuestState.Complete);
                quest.owner.Stats.research.AddXP(KnowledgeCategory.Tutorial,1);
                break;
            }
        }
    }

    /// <summary>
    /// Stores the goal and, on the server, sends it as one byte. The values 1, 3, 5 and 7 used here
    /// all fit.
    /// </summary>
    private void SetLastGoal(Quest quest,int newState) {
        lastGoalCompleted = newState;
        if(gc.net.IsServer) {
            var msg = gc.net.CreateMessage();
            msg.Write((byte)(newState));
            quest.SendMessage(msg);
        }
    }

    public override void OnReceiveMessage(Quest quest, Lidgren.Network.NetIncomingMessage msg) {
        // Stores the received byte as the goal, with no range or order check.
        byte state = msg.ReadByte();
        lastGoalCompleted = state;
    }

    private void ReloadRecovery(Quest quest) {
        // Move The Player To The Start Of The Goal
        string spawnSpot = "Sally_8";
        // Later checks override earlier ones: goals below 3 keep Sally_8, goals 5 and 6 end on
        // SamQuest0Done, and goal 7 or above ends on SamQuest10Done.
        if(lastGoalCompleted >= 3) // Already in part 2
            spawnSpot = "SamQuest8Done";
        if(lastGoalCompleted >= 5) // Already in part 3
            spawnSpot = "SamQuest0Done";
        if(lastGoalCompleted >= 7) // Done, Send Them To The End
            spawnSpot = "SamQuest10Done";
        quest.MoveOwnerTo("Starting_Area",spawnSpot);
    }

    private void SpawnTargets(Quest quest) {
        if(quest.owner.currentWorld == null || quest.owner.currentWorld.name == "character_creation")
            return;

        // The flag is set before spawning, so a creature that Create fails to return is not
        // retried. Only unfinished stages spawn their group; after a load at goal 5, for example,
        // only the three flying targets appear. Auto cleanup is turned off on every creature
        // created.
        spawnedTargets = true;
        if(lastGoalCompleted < 3) {
            for(int i = 0;i < staticSpawnLocs.Length;i++) {
                Creature t = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(staticCreatureGUID),quest.owner.currentWorld,staticSpawnLocs[i].x,staticSpawnLocs[i].y,false);
                if(t != null) {
                    t.allowAutoCleanup = false;
                }
            }
        }
        if(lastGoalCompleted < 5) {
            for(int i = 0;i < groundSpawnLocs.Length;i++) {
                Creature t = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(groundCreatureGUID),quest.owner.currentWorld,groundSpawnLocs[i].x,groundSpawnLocs[i].y,false);
                if(t != null) {
                    t.allowAutoCleanup = false;
                }
            }
        }
        if(lastGoalCompleted < 7) {
            for(int i = 0;i < flyingSpawnLocs.Length;i++) {
                Creature t = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(flyingCreatureGUID),quest.owner.currentWorld,flyingSpawnLocs[i].x,flyingSpawnLocs[i].y,false);
                if(t != null) {
                    t.allowAutoCleanup = false;
                }
            }
        }
    }
}
