/*
 * Scripts a companion creature that floats after its most hated target and speaks scripted lines
 * as it is moved along. Init turns off navigation, gravity, collision and damage. On each update,
 * when talkTime has expired and the creature is above y 20, ChitChat receives the next counter
 * value, for counter values up to 99. Which lines are spoken depends on that counter and on the
 * creature's x position.
 */
using UnityEngine;

[Factory("Creatures" , "PrologueMainframe")]
public class PrologueMainframe : BaseCreature
{
    public bool willerFollow = false;
    public bool hasOwner = false;

    public Timer followTime = new Timer(2);
    public Timer moveLoopDelay = new Timer(1);
 
    public Timer talkTime = new Timer(1);
    public int talkNumber = 1;


    public AggroTarget[] _aggroTargets;

    public PlayerEntity playerOwner;

    public PrologueMainframe()
    {
        
    }

    public override void BaseCreature_OnInit()
    {
        Debug.Log("mainframe init");
        scriptedEntity.useNaviator = false;
        scriptedEntity.factionID = 1;
        // These target fields decide which entities can become MostHated, which Update follows.
        targetFactionID = 1;
        targetEntityTypeID = 2;

        //gravity
        scriptedEntity.gravityFactor = 0f;


        scriptedEntity.mask = CollisionType.None;
        scriptedEntity.checkAgaints = CollisionType.None;

        scriptedEntity.collides = Collides.Never;
        scriptedEntity.bounciness = 1.2f;
        scriptedEntity.minBouceVelocity = 0.1f;

        scriptedEntity.ignoreDamage = true;

        SetAnimation("PrologueMainframe");
    }

    int saidSilos = 0;
    bool saidLuck =false;
    public override void BaseCreature_Update()
    {
        if (talkTime.expired() && talkNumber < 100 && scriptedEntity.pos.y > 20)
        {
            talkTime.reset();
            ChitChat(talkNumber);
            talkNumber++;
        }

        if (MostHated != null)
        {
            Vector2 goalPos = MostHated.GetPosition() + new Vector2(-2, -1.5f);


            // The lerp factor is deltaTime times 3. At 60 frames per second that is 0.05, so the
            // creature covers 5% of the remaining gap each frame and slows as it nears a point 2
            // units left of and 1.5 below the target.
            scriptedEntity.pos = Vector2.Lerp(scriptedEntity.pos, goalPos, (Time.deltaTime) * 3);
        }
    }

    public void ChitChat(int thingToSay )
    {
        if (scriptedEntity.pos.x < 70)
        {
            // Counter-based lines play only while x is below 70. Counter values not listed here
            // say nothing.
            switch (thingToSay)
            {
                case 5: scriptedEntity.Chat.Speak("testing3");
                    break;

                case 8: scriptedEntity.Chat.Speak("testing6");
                    break;

                case 13: scriptedEntity.Chat.Speak("testing1");
                    break;

                case 18: scriptedEntity.Chat.Speak("testing2");
                    break;

                case 23: scriptedEntity.Chat.Speak("testing3");
                    break;

                case 30: scriptedEntity.Chat.Speak("powerOnRebel");
                    break;


                case 35: scriptedEntity.Chat.Speak("AdventurePower2");
                    break;

            }
        }

        // The first call past x 120 says FoundSilo and sets saidSilos to 1. The block below raises
        // it to 2 in the same call, then to 3 and 4, and the third call after that reaches 5 and
        // speaks the instructions.
        if (saidSilos == 0 && scriptedEntity.pos.x > 120)
        {
            saidSilos = 1;
            scriptedEntity.Chat.Speak("FoundSilo");
        }
        if (saidSilos > 0 && saidSilos < 5)
        {
            saidSilos++;
            if (saidSilos >= 5)
            {
                scriptedEntity.Chat.Speak("instructionsSiloAdvent");
            }
        }

        // saidLuck makes this line play at most once, the first time ChitChat runs past x 230.
        if (!saidLuck && scriptedEntity.pos.x > 230)
        {
            saidLuck = true;
            scriptedEntity.Chat.Speak("mainframePowerOnlyAll");
        }
    }
}
