/*
 * Byte codes naming value kinds, with Unknown as 0 followed by numeric, string, item, point and
 * array kinds.
 */
using System;

public enum CustomDataType : byte
{
	Unknown,
	Short,
	UShort,
	Int,
	UInt,
	Float,
	Double,
	Long,
	String,
	Byte,
	Boolean,
	Item,
	Point,
	PointArray,
	ByteArray
}
