/*
 * Single-bit flags that combine; for example Visible | Editable is 0x3.
 */
using UnityEngine;
using System;


[Flags]
public enum TileFlags
{
	None = 0x00000000,
	Visible = 0x00000001,
	Editable = 0x00000002,
	Platform = 0x00000004,
	Natural = 0x00000008,
	Glass = 0x00000010,
	System = 0x00000020,

	Unsaved = 0x00000040,
}
