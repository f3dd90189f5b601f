/*
 * Static helpers that draw debug rays in the Unity scene view and test tile backgrounds.
 */
using UnityEngine;

public class HelperShortCuts {
    /// <summary>
    /// Draws only the x component of Direction, as a horizontal ray.
    /// </summary>
    public static void EasyRayDebugX(float posX, float posY, Vector2 Direction , Color _myColor) {
        Vector3 direction = Vector3.zero;
        direction.x = Direction.x;
        direction.y = 0;
        Debug.DrawRay(new Vector3(posX, posY, 0), direction, _myColor);
    }

    public static void EasyRayDebug(float posX, float posY, Vector2 Direction, Color _myColor) {
        Vector3 direction = Vector3.zero;
        direction.x = Direction.x;
        direction.y = Direction.y;
        Debug.DrawRay(new Vector3(posX, posY, 0), direction, _myColor);
    }

    /// <summary>
    /// True when the background at the tile is not natural according to TileRules.
    /// </summary>
    public static bool IsTilePointStructure(int myX, int myY, EdgeDynamicWorld myWorld) {
        var myTerrainType = myWorld.GetBackground(myX, myY);
        return !TileRules.IsNatural(myTerrainType);
    }
}
