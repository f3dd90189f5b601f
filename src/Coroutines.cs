/*
 * Two parameterless delegate types: one returns nothing, the other returns an IEnumerator to
 * iterate.
 */
using System.Collections;


public delegate void onCallback();
public delegate IEnumerator coroutineWrapper();
