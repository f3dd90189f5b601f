/*
 * Registers an Action subclass with the factory under the SelfRepairAction key.
 */
using System;
using UnityEngine;

[Factory("Actions", "SelfRepairAction")]
public class SelfRepairAction : Action
{

    public SelfRepairAction()
    {



    }

}
