/*
 * Holds the schematics a player knows, keyed by GUID, and persists the ones marked saved. Learn
 * checks the database and the GUID set, records the schematic and raises onLearned. Load replays
 * stored GUIDs through Learn; Flush writes a version, then the count and GUIDs of saved entries
 * only.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class SchematicList
{
	private const UInt16 CURRENT_VERSION = 1;

	/// <summary>
	/// Mirrors the GUIDs in schematics for fast duplicate checks; Learn updates both together.
	/// </summary>
	private HashSet<String> schematicsGUIDs = new HashSet<String>();
	private List<Schematic> schematics = new List<Schematic>();

	public event OnLearnSchematic onLearned;


	public Boolean Learn(String guid, bool saved = false)
	{

		var schematic = EGame.i.getDatabase().getTangible<SchematicData>(guid);

		// Unknown GUIDs and duplicates both return false without raising onLearned.
		if (schematic == null) return false;

		if (schematicsGUIDs.Contains(guid)) return false;

		schematics.Add(new Schematic() { guid = guid, data = schematic, saved = saved });

		schematicsGUIDs.Add(guid);

		if (onLearned != null)
		{

			onLearned(guid);

		}

		return true;
	}

	public List<Schematic> get()
	{

		return schematics;

	}

	public void Load(BinaryReader reader)
	{

		UInt16 version = reader.ReadUInt16();

		int count = reader.ReadInt32();

		for (int i = 0; i < count; ++i)
		{

			Learn(reader.ReadString(), saved: true);

		}

	}

	public void Flush(BinaryWriter writer)
	{

		writer.Write(CURRENT_VERSION);

		List<Schematic> savedSchems = new List<Schematic>();

		foreach (Schematic schem in schematics)
		{

			if (schem.saved)
			{

				savedSchems.Add(schem);

			}

		}

		writer.Write(savedSchems.Count);

		for (int i = 0; i < savedSchems.Count; ++i)
		{

			writer.Write(savedSchems[i].guid);

		}

	}

	public bool ContainsGUID(String schemGUID)
	{

		return this.schematicsGUIDs.Contains(schemGUID);

	}

}
