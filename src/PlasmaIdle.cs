/*
 * Resting state for PlasmaTree. It shows the idle animation, stops the PlasmaIdleLoop sound, and
 * switches to PlasmaAttack as soon as the tree gains a hate target.
 */
using Lidgren.Network;
using Jurassic.Library;


public class PlasmaIdle : FState<BaseCreature>
{
	public PlasmaIdle()
	{
	}

	public static PlasmaIdle i = new PlasmaIdle();

	

	//***************************************DOENTER*******************************************//

	public void doEnter(FSM<BaseCreature> fsm, PlasmaTree Tree)
	{
		
		Tree.SetAnimation("idle");
		Tree.StopLoop("PlasmaIdleLoop");	
	}

	

	//***************************************DOENTER*******************************************//

	public void OnHateChange(FSM<BaseCreature> fsm, PlasmaTree Tree, IAggroTarget oldTarget, IAggroTarget newTarget)
	{
		if(newTarget != null)
		{
			fsm.ChangeState(PlasmaAttack.i);
		}
	}
}
