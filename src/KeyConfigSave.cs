/*
 * Key binding stored as a name plus Unity KeyCode values for the main and alternate keys, unlike
 * KeyConfigInfo's strings.
 */
using UnityEngine;

public struct KeyConfigSave
{
	public string keyName;

	public KeyCode mainKey;

	public KeyCode otherKey;
}
