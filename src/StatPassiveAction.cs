/*
 * Registers an empty Action subclass with the factory as "StatPassiveAction".
 */
using System;

[Factory("Actions", "StatPassiveAction")]
public class StatPassiveAction : Action
{
}
