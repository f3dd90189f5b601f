/*
 * Test projectile with a four-frame 32x32 star animation, a half-unit body centred by its
 * quarter-unit offset, and a rotation facing its velocity.
 */
using UnityEngine;

[FactoryAttribute("Projectiles", "TestShot")]
public class TestShot : ScriptedEntityBehaviour
{
    public override void init()
    {
        scriptedEntity.animSheet = new AnimationSheet("Projectiles/Star", 32, 32);
        scriptedEntity.addAnim("Idle",.05f,new int[]{0,1,2,3},false);

        scriptedEntity.size = new Vector2(.5f,.5f);
        scriptedEntity.offset = new Vector2(-.25f,-.25f);
        // Heading in degrees from the velocity. For example, velocity (0,1) gives 90.
        scriptedEntity.rotation = Mathf.Atan2(scriptedEntity.vel.y,scriptedEntity.vel.x) * Mathf.Rad2Deg;
    }
}
