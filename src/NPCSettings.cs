/*
 * Spawn settings type for NPCs that adds nothing to ScriptedEntitySettings.
 */
using UnityEngine;

public class NPCSettings : ScriptedEntitySettings
{

}
