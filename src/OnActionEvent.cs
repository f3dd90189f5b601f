/*
 * Callback taking a slot index, a System.Action and an ActionEvent.
 */
using System;

public delegate void OnActionEvent(int index, Action action, ActionEvent evt);
