/// <summary>
/// Switches the bear into its attack state once the attack cooldown expires and FireingSolution
/// returns true, unless it is already attacking.
/// </summary>
public class ArtillaBearGlobalFireSolution : FState<BaseCreature>
{
	public static ArtillaBearGlobalFireSolution i = new ArtillaBearGlobalFireSolution();

	public void doExecute(FSM<BaseCreature> fsm, ArtillaBear entity)
	{
		if( fsm.CurrentState != ArtillaBearAttack.i && entity.AttackCoolDown.expired() && entity.FireingSolution() )
		{
			fsm.ChangeState( ArtillaBearAttack.i );
		}
	}
}
