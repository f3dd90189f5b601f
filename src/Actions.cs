/*
 * Enumerations naming the kinds of action and the events an action can raise.
 */
using System.Dynamic;
using UnityEngine;

public enum ActionType
{
    Passive,
    Activate,
    Toggle,
    Stance,
}

public enum ActionEvent
{
    ActionChange,
    ActionActivated,
    ActionToggleOn,
    ActionToggleOff,
    StanceChanged,
}
