/*
 * Registers a Tool subclass with the factory under the SeedGun key.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Tools", "SeedGun")]
public class SeedGun : Tool
{

    public override void OnMouseDown()
    {


    }

}
