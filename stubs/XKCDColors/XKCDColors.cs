// Working replacement for the XKCDColors helper: named colours with their values from the xkcd colour survey
// (only the names the game uses), and ColorTranslator.ToHtml for "#RRGGBB" strings.
using UnityEngine;

public static class XKCDColors
{
	static Color H(int rgb) { return new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f, 1f); }

	static string X(float v) { return Mathf.RoundToInt(Mathf.Clamp01(v) * 255).ToString("X2"); }

	public static class ColorTranslator
	{
		public static string ToHtml(Color c) { return "#" + X(c.r) + X(c.g) + X(c.b); }
	}

	public static readonly Color Amethyst = H(0x9b5fc0);
	public static readonly Color AquaBlue = H(0x02d8e9);
	public static readonly Color BabyBlue = H(0xa2cffe);
	public static readonly Color Blue = H(0x0343df);
	public static readonly Color BlueViolet = H(0x5d06e9);
	public static readonly Color BlueyGrey = H(0x89a0b0);
	public static readonly Color BrightGreen = H(0x01ff07);
	public static readonly Color BrightLightBlue = H(0x26f7fd);
	public static readonly Color BrightYellow = H(0xfffd01);
	public static readonly Color Bronze = H(0xa87900);
	public static readonly Color BrownishGrey = H(0x86775f);
	public static readonly Color BrownyGreen = H(0x6f6c0a);
	public static readonly Color BurntRed = H(0x9f2305);
	public static readonly Color BurntUmber = H(0xa0450e);
	public static readonly Color CandyPink = H(0xff63e9);
	public static readonly Color ChocolateBrown = H(0x411900);
	public static readonly Color Clay = H(0xb66a50);
	public static readonly Color CoolBlue = H(0x4984b8);
	public static readonly Color CoolGreen = H(0x33b864);
	public static readonly Color CoolGrey = H(0x95a3a6);
	public static readonly Color Crimson = H(0x8c000f);
	public static readonly Color DarkAqua = H(0x05696b);
	public static readonly Color DarkAquamarine = H(0x017371);
	public static readonly Color DarkBlue = H(0x00035b);
	public static readonly Color DarkCoral = H(0xcf524e);
	public static readonly Color DarkGreenBlue = H(0x1f6357);
	public static readonly Color DarkGrey = H(0x363737);
	public static readonly Color DarkGreyBlue = H(0x29465b);
	public static readonly Color DarkIndigo = H(0x1f0954);
	public static readonly Color DarkPurple = H(0x35063e);
	public static readonly Color DarkSand = H(0xa88f59);
	public static readonly Color DarkYellow = H(0xd5b60a);
	public static readonly Color DarkishRed = H(0xa90308);
	public static readonly Color Dirt = H(0x8a6e45);
	public static readonly Color DirtBrown = H(0x836539);
	public static readonly Color EmeraldGreen = H(0x028f1e);
	public static readonly Color FadedOrange = H(0xf0944d);
	public static readonly Color FoamGreen = H(0x90fda9);
	public static readonly Color ForestGreen = H(0x06470c);
	public static readonly Color ForrestGreen = H(0x154406);
	public static readonly Color Fuchsia = H(0xed0dd9);
	public static readonly Color Gold = H(0xdbb40c);
	public static readonly Color Golden = H(0xf5bf03);
	public static readonly Color GoldenRod = H(0xf9bc08);
	public static readonly Color Grape = H(0x6c3461);
	public static readonly Color Grapefruit = H(0xfd5956);
	public static readonly Color Green = H(0x15b01a);
	public static readonly Color GreenApple = H(0x5edc1f);
	public static readonly Color GreenBrown = H(0x544e03);
	public static readonly Color Green_Blue = H(0x01c08d);
	public static readonly Color GreenishBeige = H(0xc9d179);
	public static readonly Color GreenishGrey = H(0x96ae8d);
	public static readonly Color GreenishTan = H(0xbccb7a);
	public static readonly Color GreenishTurquoise = H(0x00fbb0);
	public static readonly Color Grey = H(0x929591);
	public static readonly Color GreyBlue = H(0x6b8ba4);
	public static readonly Color GreyBrown = H(0x7f7053);
	public static readonly Color GrossGreen = H(0xa0bf16);
	public static readonly Color Ice = H(0xd6fffa);
	public static readonly Color IceBlue = H(0xd7fffe);
	public static readonly Color LightBlue = H(0x95d0fc);
	public static readonly Color LightBlueGrey = H(0xb7c9e2);
	public static readonly Color LightCyan = H(0xacfffc);
	public static readonly Color LightGrey = H(0xd8dcd6);
	public static readonly Color LightGreyBlue = H(0x9dbcd4);
	public static readonly Color LightRed = H(0xff474c);
	public static readonly Color MetallicBlue = H(0x4f738e);
	public static readonly Color Mud = H(0x735c12);
	public static readonly Color NeonBlue = H(0x04d9ff);
	public static readonly Color OffWhite = H(0xffffe4);
	public static readonly Color Olive = H(0x6e750e);
	public static readonly Color PaleGrey = H(0xfdfdfe);
	public static readonly Color PaleRed = H(0xd9544d);
	public static readonly Color PaleTeal = H(0x82cbb2);
	public static readonly Color Pink = H(0xff81c0);
	public static readonly Color PinkPurple = H(0xdb4bda);
	public static readonly Color PowderBlue = H(0xb1d1fc);
	public static readonly Color Purple = H(0x7e1e9c);
	public static readonly Color Purple_Blue = H(0x5d21d0);
	public static readonly Color RadioactiveGreen = H(0x2cfa1f);
	public static readonly Color Red = H(0xe50000);
	public static readonly Color RedBrown = H(0x8b2e16);
	public static readonly Color Reddish = H(0xc44240);
	public static readonly Color Rust = H(0xa83c09);
	public static readonly Color SandBrown = H(0xcba560);
	public static readonly Color Silver = H(0xc5c9c7);
	public static readonly Color TomatoRed = H(0xec2d01);
	public static readonly Color VeryDarkBrown = H(0x1d0200);
	public static readonly Color White = H(0xffffff);
	public static readonly Color WindowsBlue = H(0x3778bf);
	public static readonly Color Yellow = H(0xffff14);
}
