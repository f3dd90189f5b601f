/*
 * Base class for states whose handlers are found by name through reflection on the subclass.
 * invoke looks up a public method and caches both hits and misses. It checks the argument count
 * and the FSM parameter's type, then calls the method with the FSM and agent placed before the
 * passed data. enter, execute and exit call doEnter, doExecute and doExit with no data, so a
 * subclass defines only the handlers it needs; failures are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

public class FState<agent_type>
{
    private Type thisType;
    private object syncronizer = new object();

    private Dictionary<string , MethodInfo> methods = new Dictionary<string, MethodInfo>();
    private HashSet<string> invalidMethods = new HashSet<string>();

    public FState() {
        // GetType returns the runtime subclass, so lookups find handlers such as FrogJump.doEnter.
        thisType = GetType();
    }
    static object[] emptyParameters = new object[0];

    public void invoke(FSM<agent_type> fsm, agent_type agent, string method, object[] parameters, SendMessageOptions options) {
        // A name that failed once is cached, so later calls skip reflection; the option still
        // decides whether the miss is logged.
        if (invalidMethods.Contains(method)) {
            if (options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("Method '" + method + "' does not exist in this state. (Cached)");
            }
            return; //ERROR! 
        }
        MethodInfo methodInfo = null;
        if (methods.ContainsKey(method)) {
            methodInfo = methods[method];
        } else {
            // GetMethod with only a name sees public methods, so handlers must be public.
            methodInfo = thisType.GetMethod(method);
            if (methodInfo == null) {
                if (options == SendMessageOptions.RequireReceiver) {
                    Debug.LogError("Method '" + method + "' does not exist in this state. (First time)");
                }
                invalidMethods.Add(method);
                return; //ERROR! 
            }
            methods.Add(method, methodInfo);
        }

        var invokeParams = methodInfo.GetParameters();

        // Handlers take the FSM and the agent before the data, so doEnter(fsm, entity) needs an
        // empty data array; a handler with fewer than two parameters never matches.
        if (parameters.Length != invokeParams.Length - 2) {
            Debug.LogError("A call to SendMessage does NOT have the valid number of parameters!(" + method + ")");
            return;
        }
        // Only the FSM parameter is checked, by exact type; a wrong agent type makes Invoke throw,
        // which the catch below logs.
        if (invokeParams[0].ParameterType != fsm.GetType()) {
            Debug.LogError("This method does not take an FSM of type " + fsm.GetType() + ")");
            return; 
        }

        object[] mixedParams = new object[invokeParams.Length];
        mixedParams[0] = fsm;
        mixedParams[1] = agent;
        for (int i = 0; i < parameters.Length; i++) {
            mixedParams[i + 2] = parameters[i];
        }
        try {
            // enter, execute and exit already hold this lock, and C# locks are reentrant on one
            // thread, so the nested lock does not block.
            lock (syncronizer) {
                methodInfo.Invoke(this, mixedParams);
            }
        } catch (Exception e) {
            string paramS = string.Empty;
            foreach (var p in parameters) {
                paramS = paramS + p + ",";
            }
            Debug.LogError("Invoke error <" + fsm + "> " + method + "," + agent + ",{" + paramS + "}:\n" + e.ToString());
        }

    }

    public void enter(FSM<agent_type> fsm, agent_type agent) {
        lock (syncronizer) {
            invoke(fsm, agent, "doEnter", emptyParameters, SendMessageOptions.DontRequireReceiver);
        }
    }
    public void execute(FSM<agent_type> fsm, agent_type agent) {
        lock (syncronizer) {
            invoke(fsm, agent, "doExecute", emptyParameters, SendMessageOptions.DontRequireReceiver);

        }
    }
    public void exit(FSM<agent_type> fsm, agent_type agent) {
        lock (syncronizer) {
            invoke(fsm, agent, "doExit", emptyParameters, SendMessageOptions.DontRequireReceiver);
        }
    }
}
