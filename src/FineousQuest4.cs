/// <summary>
/// Defines a companion creature that floats with no gravity, never collides and ignores damage; on
/// the non-client side it starts in the FineousFollow state. Its public fields hold the state that
/// FineousFollow and FineousAttack read and write: the claimed player owner, the aggro list and the
/// follow flag. On each update, once talkTime's 6 units pass while talkNumber is below 100 and the
/// y position exceeds 20, ChitChat speaks the line for the current number and the number advances.
/// Only 1 to 5, 20 and 21 have lines, so numbers 6 to 19 pass silently over 14 ticks.
/// </summary>
[FactoryAttribute("Creatures", "FineousQuest4")]
public class FineousQuest4 : BaseCreature {
	
	public bool willerFollow		 								= false;
	public bool	hasOwner											= false;	
	public AggroTarget[] _aggroTargets 								= null;
	public PlayerEntity playerOwner									= null;
	public Timer followTime											= new Timer(2);
	public Timer moveLoopDelay										= new Timer(1);	
	public Timer talkTime											= new Timer (6);
	public int talkNumber											= 1;

	
	public FineousQuest4 ()
	{}
	
	 public override void BaseCreature_OnInit ()
	{		
		scriptedEntity.useNaviator 									= false;
		scriptedEntity.factionID 									= 1;		
		targetFactionID			 									= 1;
		targetEntityTypeID		 									= 2;

		scriptedEntity.gravityFactor							 	= 0f;
		scriptedEntity.mask 										= CollisionType.None;
        scriptedEntity.checkAgaints 								= CollisionType.None;
        scriptedEntity.collides 									= Collides.Never;
        scriptedEntity.bounciness 									= 1.2f;
        scriptedEntity.minBouceVelocity 							= 0.1f;

		scriptedEntity.ignoreDamage 								= true;
		if(!gc.net.IsClient)
		FSM.ChangeState 											(FineousFollow.i);
		SetAnimation (FineousNames.Quest4IdleAnim);
	}
	
	public override void BaseCreature_Update ()
	{
		if (talkTime.expired() && talkNumber < 100 && scriptedEntity.pos.y > 20){
			talkTime.reset();
			ChitChat(talkNumber);
			talkNumber++;
		}
	}
	
	public void ChitChat(int thingToSay){
		switch(thingToSay){
			case 1:
			scriptedEntity.Chat.Speak(FineousNames.StayClose);
			break;
			case 2:
			scriptedEntity.Chat.Speak(FineousNames.ThisWay);
			break;
			case 3:
			scriptedEntity.Chat.Speak(FineousNames.NotFarNow);
			break;
			case 4:
			scriptedEntity.Chat.Speak(FineousNames.WatchOutForCreatures);
			break;
			case 5:
			scriptedEntity.Chat.Speak(FineousNames.AlmostThere);
			break;
			case 20:
			scriptedEntity.Chat.Speak(FineousNames.KeepUp);
			break;
			
			case 21:
			scriptedEntity.Chat.Speak(FineousNames.AreYouStillThere);
			break;
			
		}
	}
	
}
