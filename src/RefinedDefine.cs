/*
 * Registers RefinedDefine in the ItemDefines set, adding nothing to ItemDefine.
 */
using UnityEngine;

[SingletonSet("ItemDefines", "RefinedDefine")]
public class RefinedDefine : ItemDefine
{
}
