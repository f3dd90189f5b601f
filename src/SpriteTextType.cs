/*
 * Two kinds: Static 0, which is the default, and BurstText 1.
 */
using UnityEngine;


public enum SpriteTextType
{
	Static,
	BurstText,
}
