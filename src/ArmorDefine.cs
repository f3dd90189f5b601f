using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Registered in the "ItemDefines" set. Adds nothing to ItemDefine.
/// </summary>
[SingletonSet("ItemDefines", "ArmorDefine")]
public class ArmorDefine : ItemDefine
{
}
