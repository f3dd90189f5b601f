/*
 * Runs a generic agent through states held as FState objects. Update runs the global state's
 * doExecute handler and then the current state's. ChangeState calls exit on the old state, keeps
 * it as the last state and calls enter on the new one. SendMessage passes a named call with data
 * to the current state and then to the global state.
 */
using System;
using UnityEngine;

public class FSM<agent_type>
{
    public agent_type agent;
    /// <summary>
    /// Every slot starts on one static state with no handlers, shared by each FSM of this agent
    /// type, so the first ChangeState can call exit without a null check.
    /// </summary>
    private FState<agent_type> currentState = emptyState;
    private FState<agent_type> lastState = emptyState;
    private FState<agent_type> globalState = emptyState;

    public System.Random randomzier = new System.Random(); 

    public FSM(agent_type source) {
        agent = source;
    }
    
    static FState<agent_type> emptyState = new FState<agent_type>();

    public FState<agent_type> CurrentState {
        get { return currentState; }
    }

    public FState<agent_type> LastState {
        get { return lastState; }
    }

    public FState<agent_type> GlobalState {
        get { return globalState; }
    }

    public void Update() {
        if (globalState != null) {
            globalState.execute(this, agent);
        }
        if (currentState != null) {
            currentState.execute(this, agent);
        }

    }

    public void SetGlobalState(FState<agent_type> newGlobalState) {
        globalState = newGlobalState;
    }

    public void ChangeState(FState<agent_type> newState) {
        if (newState == null) {
            return; 
        }
        currentState.exit(this, agent);
        lastState = currentState;
        currentState = newState;
        currentState.enter(this, agent);
    }

    /// <summary>
    /// ChangeState also stores the current state as the last one, so two reverts in a row end where
    /// they began.
    /// </summary>
    public void RevertToLastState() {
        ChangeState(lastState);
    }

    /// <summary>
    /// A missing handler is logged for the current state but silently skipped for the global one.
    /// </summary>
    public void SendMessage(string methodName, params object[] data) {
        currentState.invoke(this, agent, methodName, data, SendMessageOptions.RequireReceiver);
        if (globalState != null) {
            globalState.invoke(this, agent, methodName, data, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void SendMessage(string methodName, SendMessageOptions option, params object[] data) {
        currentState.invoke(this, agent, methodName, data, option);
        if (globalState != null) {
            globalState.invoke(this, agent, methodName, data, SendMessageOptions.DontRequireReceiver);
        }
    }
}
