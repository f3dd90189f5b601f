/*
 * Base script for NPC behaviours, adding empty virtual hooks for anchoring, special activation by
 * a player, activation and chat, which subclasses override.
 */
using UnityEngine;

public class NPCScript : ScriptedEntityBehaviour
{
    #region NPC

    public virtual void OnAnchored(Placeable placeable)
    {
    }

    public virtual void ActivateSpecial(string option, PlayerEntity player)
    {
    }

    public virtual void OnActivated(PlayerEntity player)
    {
    }

    public virtual void DoChat(int whichChat)
    {
    }
    #endregion
}
