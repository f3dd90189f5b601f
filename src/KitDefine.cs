/*
 * Empty item define, registered under the name that KitData assigns as its itemDefine.
 */
using UnityEngine;

[SingletonSet("ItemDefines", "KitDefine")]
public class KitDefine : ItemDefine
{
	
}
