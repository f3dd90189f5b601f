/*
 * Byte bit flags with one bit per member from Floor up to Table; Count holds 8, the same value as
 * Left.
 */
using System;

[Flags]
public enum FixtureType : byte
{
	None = 0,
	Floor = 1,
	Ceiling = 2,
	Background = 4,
	Left = 8,
	Right = 0x10,
	FloorAndCeiling = 0x20,
	LeftAndRight = 0x40,
	Table = 0x80,
	Count = 8
}
