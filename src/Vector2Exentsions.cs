/*
 * Tests whether a value lies within a vector's inclusive x-to-y range.
 */
using UnityEngine;

public static class Vector2Exentsions {
    public static bool WithinRange(this Vector2 range, float value) {
        return (range.x <= value && range.y >= value);
    }

    
}
