/*
 * Pairs an FSM with one of its states; it holds data only.
 */
using UnityEngine;

public class FStateSettings<agent_type>
{
    public FSM<agent_type> fsm;
    public FState<agent_type> state;

	public FStateSettings(){}
}
