/*
 * Provides one static array of five colors, read by index 0 through 4.
 */
using UnityEngine;

public class DamageColor
{
    public static Color[] color = {
        XKCDColors.Purple,
        XKCDColors.White,
        XKCDColors.Red,
        XKCDColors.Green,
        XKCDColors.Yellow,  
    };
}
