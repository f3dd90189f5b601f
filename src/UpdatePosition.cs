/*
 * Callback type receiving a position and a velocity as Vector2 values.
 */
using UnityEngine;

public delegate void UpdatePosition( Vector2 position, Vector2 velocity );
