/*
 * Spawns a platform creature, named in the placeable's custom data, at the placeable's middle on
 * the server. It then sets the platform moving toward an offset also read from custom data.
 * Spawning is attempted both on allocation and on dungeon player entry. Deallocation kills the
 * creature and clears the reference so a later spawn can happen.
 */
using UnityEngine;
[FactoryAttribute("Placeables", "MovingPlatformController")]
public class MovingPlatformController : PlaceableScript
{
    private Creature creature;

    public string PlatformCreature
    {
        get
        {
            var activateDenied = string.Empty;
            placeable.customData.get("PlatformCreature".i(), out activateDenied);

            return activateDenied;
        }
    }

    public Vector2 MovePosition
    {
        get
        {
            var moveX = 0;
            var moveY = 0;
            placeable.customData.get("MoveX".i(), out moveX);
            placeable.customData.get("MoveY".i(), out moveY);

            return new Vector2(moveX, moveY);
        }
    }

    public float MoveSpeed
    {
        get
        {
            var moveSpeed = 0.0f;
            var moveSpeedInt = 0;

            // Falls back to an integer read when the float read reports failure, so a stored int 3
            // comes back as 3.0.
            if (!placeable.customData.get("MoveSpeed".i(), out moveSpeed))
            {
                if (placeable.customData.get("MoveSpeed".i(), out moveSpeedInt))
                {
                    moveSpeed = moveSpeedInt;
                }
            }

            return moveSpeed;
        }
    }

    public override void OnDungeonPlayerEnter(PlayerEntity player)
    {
        SpawnPlatform();
    }

    public override void OnAllocated()
    {
        SpawnPlatform();
    }

    public override void OnDeallocated()
    {
        if (creature != null)
        {
            creature.kill();
            creature = null;
        }
    }

    private void SpawnPlatform()
    {
        if (EGame.i == null)
            return;

        // Run this on the server only.
        if (gc.net.IsClient)
            return;

        // Only one platform per controller: repeat calls from allocation and player entry do
        // nothing while one exists.
        if (creature != null)
            return;

        creature = EGame.i.getCreatureFactory().Create(
            EGame.i.getDatabase().getTangible<CreatureData>(PlatformCreature),
            placeable.world,
            placeable.Middle.x,
            placeable.Middle.y,
            false);

        if (creature == null)
            return;

        // The controller owns the platform's lifetime, with damage and automatic cleanup off, so
        // only OnDeallocated kills it.
        creature.ignoreDamage = true;
        creature.allowAutoCleanup = false;
        creature.factionID = 1;

        var platform = creature.script as Platform;
        // A creature whose script is not a Platform stays spawned but gets no movement.
        if (platform == null)
            return;

        // The platform travels between the placeable's middle and that point plus the MovePosition
        // offset.
        platform.SetMovement(MoveSpeed, placeable.Middle, placeable.Middle + MovePosition);
    }
}
