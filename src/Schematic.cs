/*
 * Holds a schematic's GUID, its data and whether it has been saved.
 */
using System.IO.Compression;

public class Schematic
{
	public string guid;
	public SchematicData data;
	public bool saved;
}
