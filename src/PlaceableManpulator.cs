/*
 * Drives a player's two-step removal of a placeable: the first TargetPlaceable shows an arrow, and
 * a second one on the same placeable swaps it for a timer. Update removes the placeable once the
 * timer expires. Moving away from the spot where targeting began cancels everything through Clear.
 * Admins skip the world, removable and event-lock checks and remove with force.
 */
using UnityEngine;

public class PlaceableManpulator {
    private PlayerEntity playerEntity;

    private AnimationEffect arrow;
    private AnimationEffect timer;

    private Placeable targetedPlaceable;
    private Vector2 targetPosition;
    /// <summary>
    /// One unit of time between confirming and removal; it is reset when the timer state starts.
    /// </summary>
    private Timer removeTimer = new Timer(1);
    private PlaceableManpulatorState state;

    public PlaceableManpulator(PlayerEntity playerEntity) {
        this.playerEntity = playerEntity;
    }

    private void Clear()
    {
        if (arrow != null) {
            arrow.done = true;
            arrow = null;
        }
        if (timer != null) {
            timer.done = true;
            timer = null;
        }
        targetedPlaceable = null;
        targetPosition = Vector2.zero;
        state = PlaceableManpulatorState.Idle;
    }

    public void Update() {
        // Any movement since targeting began aborts the pending removal.
        if (state != PlaceableManpulatorState.Idle && targetPosition != playerEntity.pos)
            Clear();
        if (state == PlaceableManpulatorState.Timer && removeTimer.expired()) {
            var isAdmin = playerEntity.Container.HasAdmin();
            // For an admin the removal is forced, so the placeable cannot refuse it; an item is
            // still left when the placeable is recoverable.
            if (playerEntity.EOSWorld.placeableLayer.RemovePlaceable(targetedPlaceable, isAdmin, true, playerEntity)) {
                playerEntity.SFX.DoPlaceableRemoveFX(targetedPlaceable.Middle.x, targetedPlaceable.Middle.y);
                // A client also sends the removal, with the player, through the chunk holding the
                // home tile.
                if (gc.net.IsClient) {
                    WorldNetChunk chunk = null;
                    if (ENet.i.getWorldNetChunk(targetedPlaceable.area[0].x, targetedPlaceable.area[0].y, playerEntity.currentWorld.worldID, out chunk)) {
                        chunk.RemovePlaceable((ushort)targetedPlaceable.area[0].x, (ushort)targetedPlaceable.area[0].y, playerEntity);
                    }
                }
            }
            Clear();
        }
    }

    public void TargetPlaceable(Placeable placeable) {
        var isAdmin = playerEntity.Container.HasAdmin();
        if (!isAdmin) {
            if (!playerEntity.EOSWorld.allowPlaceableRemove) return;
            if (!placeable.removeable) return;
            if (placeable.world.IsPredefinedEventLocked(placeable.area[0].x, placeable.area[0].y)) return;
        }
        // In the Timer state further targeting is ignored until Update clears it.
        switch (state) {
            case PlaceableManpulatorState.Idle:
                targetedPlaceable = placeable;
                targetPosition = playerEntity.pos;
                if (arrow == null) {
                    arrow = playerEntity.SFX.AddArrow(placeable.Middle.x, placeable.Middle.y);
                }
                state = PlaceableManpulatorState.Arrow;
                break;
            // Targeting a different placeable just moves the arrow; targeting the same one again
            // starts the countdown.
            case PlaceableManpulatorState.Arrow:
                if (targetedPlaceable != placeable) {
                    targetedPlaceable = placeable;
                    if (arrow != null) arrow.done = true;
                    arrow = playerEntity.SFX.AddArrow(placeable.Middle.x, placeable.Middle.y);
                }
                else {
                    if (arrow != null) {
                        arrow.done = true;
                        arrow = null;
                    }
                    removeTimer.reset();
                    timer = playerEntity.SFX.AddTimer(placeable.Middle.x, placeable.Middle.y, 1f);
                    state = PlaceableManpulatorState.Timer;
                }
                break;
        }
    }
}
