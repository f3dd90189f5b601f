/*
 * Teleports the owning entity a configured distance in the direction it faces, within the same
 * world. It refuses to run in an EdgeAlternateWorld. A non-client instance computes the
 * destination and tries up to five spots: the target, two tiles left, right, up and down. A spot
 * is used only if a 3 by 4 block of foreground tiles from it is empty, then the teleport-in effect
 * is shown. If no spot is clear it reports "Out of Range" and fails. A client skips the search and
 * goes straight to the base activation.
 */
using System;
using UnityEngine;


[Factory("Actions", "VectorTeleporterAction")]
public class VectorTeleporterAction : Action {

    int teleportRange;

    public override bool OnActivate() {
        
        if (owner.currentWorld is EdgeAlternateWorld) {
            BannerTextUIAPI.AddInfoBannerText("Activate in a different zone.");
            // Clears the activated flag before failing so the action is not left marked as in use.
            activated = false;

            return false;
        }

        // Reads the range on every activation, falling back to 10 tiles.
        actionData.customData.getInt("range", out teleportRange, 10);

        if (gc.net.IsClient == false) {

            Vector2 toPosition = owner.pos; // get position of player.

            toPosition.x--; // shift to left
            toPosition.y--; // shift to be above

            // Example with the owner at (50, 20), facing right and range 10: after the shifts
            // above the target is (59, 19).
            if (owner.Flipped) toPosition.x -= teleportRange; // Shift Left
            else toPosition.x += teleportRange; // Shift Right

            // Casts truncate the float position; at (59, 19) the check covers tiles x 59 to 61 and
            // y 19 to 22.
            if (IsAreaClear((int)toPosition.x, (int)toPosition.y)) {
                EGame.i.WarpEntity(toPosition, owner, owner.currentWorld, false, true);
            }
            else if (IsAreaClear((int)toPosition.x - 2, (int)toPosition.y)) {
                toPosition.x -= 2;
                EGame.i.WarpEntity(toPosition, owner, owner.currentWorld, false, true);
            }
            else if (IsAreaClear((int)toPosition.x + 2, (int)toPosition.y)) {
                toPosition.x += 2;
                EGame.i.WarpEntity(toPosition, owner, owner.currentWorld, false, true);
            }
            else if (IsAreaClear((int)toPosition.x, (int)toPosition.y - 2)){
                toPosition.y -= 2;
                EGame.i.WarpEntity(toPosition, owner, owner.currentWorld, false, true);
            }
            else if (IsAreaClear((int)toPosition.x, (int)toPosition.y + 2)) {
                toPosition.y += 2;
                EGame.i.WarpEntity(toPosition, owner, owner.currentWorld, false, true);
            }
            else {
                BannerTextUIAPI.AddInfoBannerText("Out of Range");
                return false;
            }
            // A server sends the effect over the network; a game that is neither client nor server
            // toggles it locally through SFX.
            if (gc.net.IsServer)
                owner.Network.ToggleEffect(PlayerEffect.VectorTeleportIn, true);
            else
                owner.SFX.ToggleEffect(PlayerEffect.VectorTeleportIn, true);
        }
    
        return base.OnActivate();
    }

    /// <summary>
    /// Scans a 3-wide, 4-tall block starting at the given tile; any non-empty foreground tile
    /// rejects the spot.
    /// </summary>
    bool IsAreaClear(int checkX, int checkY) {
        for (int x = 0; x < 3; x++) {
            for (int y = 0; y < 4; y++) {
                if (owner.EOSWorld.GetForeground(checkX + x, checkY + y) != TerrainType.Empty)
                    return false;
            }
        }

        return true;
    }
}
