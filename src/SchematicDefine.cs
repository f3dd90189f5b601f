/*
 * Registers a singleton item define under the SchematicDefine key, which SchematicData names.
 */
using UnityEngine;

[SingletonSetAttribute("ItemDefines", "SchematicDefine")]
public class SchematicDefine : ItemDefine
{

    public SchematicDefine()
    {



    }

}
