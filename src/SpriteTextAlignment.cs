/*
 * Three alignments: Left 0, Middle 1, Right 2.
 */
using UnityEngine;


public enum SpriteTextAlignment
{
	Left,
	Middle,
	Right
}
