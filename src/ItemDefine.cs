/*
 * Base crafting behavior: builds the schematic's result item with charges equal to the schematic
 * count times the requested count. When the tangible is marked unique, the item gets a random
 * 64-bit serial, plus a generated name when a random name set is defined.
 */
using UnityEngine;
using System;
using Jurassic.Library;

public class ItemDefine {
	private static System.Random rnd = new System.Random();
	
	public ItemDefine() {}

	public virtual Item craftItem(int count, SchematicData data, Sack resources) {
		Debug.LogError("CALLING BASE FUNCTION");

		Item item = new Item();

		item.TangibleGUID = data.result;
		// The ushort cast wraps before Charges clamps. For example, 300 × 300 = 90000 becomes
		// 24464.
		item.Charges = (ushort)(data.count * count);

		if(item.getTangibleData().isUnique == true) 
		{
			if(item.getTangibleData().randomNameSet != string.Empty)
				item.name = MarkovNameGenerator.Name;
			
			item.serialID = Get64BitRandom();
		}

		return item;
	}

	/// <summary>
	/// Fills 8 random bytes and reads them as one unsigned 64-bit value, in the platform's byte
	/// order.
	/// </summary>
	public static ulong Get64BitRandom() {
		byte[] buf = new byte[8];
		rnd.NextBytes(buf);
		return BitConverter.ToUInt64(buf, 0);
	}
}
