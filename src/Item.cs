/*
 * Represents an item stack and its data. A tangible GUID points to a database entry, alongside a
 * charge count, an optional custom name, a serial ID for unique items, a tint color and custom
 * data. Tangible data and the item define are looked up lazily and cached until the GUID changes.
 * Each change first snapshots the old state into the static beforeCopy, then raises changeEvent
 * with that snapshot and this item. Flush and Load write and read every field. Send and Receive
 * use a flags byte and the tangible's numeric uniqueID instead of the GUID.
 */
using UnityEngine;
using System.IO;
using Lidgren.Network;

/// <summary>
/// Bit values that Send ORs together to mark which optional fields follow in the message.
/// </summary>
public enum ItemFlags {
	None = 0,
	Name = 1,
	Color = 2,
	SerialID = 4
}

public delegate void OnItemChange(ItemChangeEvent eventType, Item oldItem, Item newItem);

public class Item {
	/// <summary>
	/// Zero means not unique. Unique items compare by this value in Equals.
	/// </summary>
	public ulong serialID = 0;
	public bool referenceItem = false;
	
	TangibleData data = null;
	ItemDefine itemDefine = null;
	
	public string name = string.Empty;

	public Color32 color = Color.white;
	
	string tangibleGUID = string.Empty;
	
	//unique; for instances where vital unique info is spawned (tool durability for example)
	public CustomData customData = new CustomData();
	
	/// <summary>
	/// Stored as a ushort, so the setter clamps values into 0..65535.
	/// </summary>
	ushort charges = 1; //ushort is 0-65535
	
	public event OnItemChange changeEvent = null;
	
	public Item() {
		
	}
	
	public static Item ItemEmpty {
		get {
			Item item = new Item();
			item.Empty();
			return item;
		}
	}
	
	public bool Unique {
		get {
			return serialID != 0;
		}
	}
	
	/// <summary>
	/// One snapshot object is shared by every Item. The old-item argument a handler receives is
	/// overwritten by the next change to any item.
	/// </summary>
	static Item beforeCopy = new Item();
	static Item empty = new Item();
	static ItemDefine undefineItem = new ItemDefine();
	
	public string TangibleGUID {
		get {
			return tangibleGUID;
		}
		set {
			// A new GUID drops the cached tangible data and define, so both are looked up again on
			// next use.
			if(tangibleGUID != value) {
				CopyTo(beforeCopy);
				tangibleGUID = value;
				data = null;
				itemDefine = null;
				
				if(changeEvent != null)
					changeEvent(ItemChangeEvent.Set, beforeCopy, this);
			}
		}
	}
	
	public int Charges {
		get {
			// An empty item always reports 0 charges, whatever is stored.
			if(isEmpty()) return 0;
			return charges;
		}
		set {
			if(charges != value) {
				CopyTo(beforeCopy);
				// The clamp runs after the inequality test. For example, 70000 stores 65535 and -5
				// stores 0.
				charges = (ushort)Mathf.Clamp(value, 0, ushort.MaxValue);
				
				if(changeEvent != null)
					changeEvent(ItemChangeEvent.Charges, beforeCopy, this);
			}
		}
	}
	
	public TangibleData getTangibleData() {
		// Looked up once per GUID and cached in data. This can still be null when the database has
		// no entry.
		if(data == null) data = EGame.i.getDatabase().getTangible<TangibleData>(tangibleGUID);
		return data;
	}
	
	public ItemDefine getDefine() {
		if(itemDefine == null) 
		{
			// Items with no tangible data or an empty define key get the shared default
			// ItemDefine.
			if(getTangibleData() == null || getTangibleData().itemDefine == string.Empty)
				itemDefine = undefineItem;
			else
				itemDefine = EGame.i.itemDefines[getTangibleData().itemDefine];
		}
		return itemDefine;
	}

	public string Name {//can't actually set the name
		get { 
			// A custom name wins. Otherwise the tangible's name is used, or "Unknown" when there
			// is no tangible data.
			if(name != string.Empty) return name;
			return getTangibleData() == null ? "Unknown" : getTangibleData().name;
		}
	}

	/// <summary>
	/// Emptiness is defined by the GUID alone. Name, serial and color are left as they were.
	/// </summary>
	public void Empty(bool doEvent = true) {
		CopyTo(beforeCopy);

		tangibleGUID = string.Empty;
		data = null;
		itemDefine = null;
		charges = 0;

		if(doEvent && changeEvent != null)
			changeEvent(ItemChangeEvent.Set, beforeCopy, this);
	}

	public bool isEmpty() {
		return tangibleGUID == string.Empty;
	}
	
	/// <summary>
	/// Takes every stored field from the other item and drops the cached lookups. Copy uses this on
	/// a fresh item.
	/// </summary>
	public void Set(Item item, bool ignoreEvent = false) {
		CopyTo(beforeCopy);
		
		name = item.name;
		serialID = item.serialID;
		tangibleGUID = item.tangibleGUID;
		charges = item.charges;
		customData = item.customData;
		color = item.color;
		
		data = null;
		itemDefine = null;
		
		if(changeEvent != null && !ignoreEvent) changeEvent(ItemChangeEvent.Set, beforeCopy, this);
	}
	
	/// <summary>
	/// The target's cached lookups are cleared, so it resolves its own tangible data again when
	/// asked.
	/// </summary>
	void CopyTo(Item item) {
		if(item == null) {
			Empty ();
			return;
		}
		
		item.name = name;
		item.serialID = serialID;
		item.tangibleGUID = tangibleGUID;
		item.charges = charges;
		item.color = color;
		item.data = null;
		item.itemDefine = null;
		item.customData = customData;
	}
	
	public Item Copy() {
		Item item = new Item();
		item.Set (this, false);
		return item;
	}
	
	/// <summary>
	/// Fields are read in exactly the order Flush writes them. The two methods must change
	/// together.
	/// </summary>
	public void Load(BinaryReader reader) {
		CopyTo(beforeCopy);
		
		name = reader.ReadString();
		serialID = reader.ReadUInt64();
		tangibleGUID = reader.ReadString();
		charges = reader.ReadUInt16();
		// Only RGB is stored, and alpha is always restored as 255.
		color = new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), 255);
		
		customData.Load(reader);
		
		if(changeEvent != null)
			changeEvent(ItemChangeEvent.Set, beforeCopy, this);
	}
	
	public void Flush(BinaryWriter writer) {
		writer.Write(name);
		writer.Write(serialID);
		writer.Write(tangibleGUID);
		writer.Write(charges);
		writer.Write(color.r);
		writer.Write(color.g);
		writer.Write(color.b);

		customData.Flush(writer);
	}
	
	public void Send(NetOutgoingMessage msg) {
		ItemFlags flags = ItemFlags.None;
		
		// White color, an empty name and a zero serial are left out of the message. Receive
		// restores those defaults when their flag is absent.
		if(name != string.Empty) flags |= ItemFlags.Name;
		if(serialID != 0) flags |= ItemFlags.SerialID;
		if(color != Color.white) flags |= ItemFlags.Color;
		
		msg.Write((byte)flags);
		
		if(name != string.Empty) msg.Write(name);
		
		if(serialID != 0)
			msg.Write(serialID);
		
		// A uniqueID of 0 is written for items with no tangible data.
		if(getTangibleData() != null)	msg.Write(getTangibleData().uniqueID);
		else msg.Write((uint)0);
		
		msg.Write(charges);
		
		if(color != Color.white) {
			msg.Write(color.r);
			msg.Write(color.g);
			msg.Write(color.b);
		}

		customData.Send(msg);
	}
	
	public void Receive(NetIncomingMessage reader) {
		CopyTo (beforeCopy);
		
		ItemFlags flags = (ItemFlags)reader.ReadByte();
		
		if((flags & ItemFlags.Name) == ItemFlags.Name)
			name = reader.ReadString();
		else
			name = string.Empty;
		
		if((flags & ItemFlags.SerialID) == ItemFlags.SerialID)
			serialID = reader.ReadUInt64();
		else
			serialID = 0;
		
		// The numeric ID is mapped back to a GUID through the database. An unknown ID leaves the
		// item empty but still reads the charges.
		uint guid = reader.ReadUInt32();
		data = EGame.i.getDatabase().getTangible<TangibleData>(guid);
		if(data != null) tangibleGUID = data.guid;
		else tangibleGUID = string.Empty;
		
		charges = reader.ReadUInt16();
		
		if((flags & ItemFlags.Color) == ItemFlags.Color)
			color = new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), 255);
		else
			color = Color.white;

		customData.Receive(reader);

		if(changeEvent != null)
			changeEvent(ItemChangeEvent.Set, beforeCopy, this);
	}
	
	/// <summary>
	/// Two empty items with equal serials are equal. A stack of 5 and a stack of 10 with the same
	/// GUID and serial 0 are also equal, because charges, name and color are not compared.
	/// </summary>
	public bool Equals(Item b) {
		
		if(isEmpty() && !b.isEmpty()) return false;
		if(!isEmpty() && b.isEmpty()) return false;
		if(tangibleGUID != b.tangibleGUID) return false;
		if(serialID != b.serialID) return false;
		
		return true;
	}
}
