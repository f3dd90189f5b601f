/*
 * Five font styles; Big is 0 and Medium, declared last, is 4.
 */
using UnityEngine;


public enum SpriteTextFont
{
	Big,
	BigBold,
	BigItalic,
	Small,
	Medium
}
