/*
 * Holds the world's rifts and indexes them by 64-tile sector, allowing at most one rift per
 * sector. Creation and removal are only queued; Update applies removals, then additions, then
 * updates every active rift, and Save holds the same lock on the active list. getRift searches a
 * point's sector and its eight neighbours, which sets the spacing that CreateRift and Load
 * enforce. On a server, created and removed rifts are also registered with or unregistered from
 * the network.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class RiftManager
{
	public const float MIN_RIFT_RANGE = 200f;
	private const int SECTOR_COUNT = 9;
	private EdgeDynamicWorld world;
	private int i;
	/// <summary>
	/// Sector ID to the single rift in that sector.
	/// </summary>
	private Dictionary<int, Rift> riftsBySector = new Dictionary<int, Rift>();
	private List<Rift> activeRifts = new List<Rift>();
	private List<Rift> removingRifts = new List<Rift>();
	private List<Rift> addingRifts = new List<Rift>();
	/// <summary>
	/// Offsets of the own sector and its eight neighbours, one sector width apart on each axis.
	/// </summary>
	private Point[] sectorNeighbours = new Point[9];
	public static bool globa_enable = true;
	public RiftManager(EdgeDynamicWorld world)
	{
		this.world = world;
		this.sectorNeighbours[0] = new Point(0, 0);
		this.sectorNeighbours[1] = new Point(64, 0);
		this.sectorNeighbours[2] = new Point(-64, 0);
		this.sectorNeighbours[3] = new Point(0, -64);
		this.sectorNeighbours[4] = new Point(0, 64);
		this.sectorNeighbours[5] = new Point(-64, -64);
		this.sectorNeighbours[6] = new Point(64, -64);
		this.sectorNeighbours[7] = new Point(-64, 64);
		this.sectorNeighbours[8] = new Point(64, 64);
	}
	/// <summary>
	/// Integer division by 64 gives sector coordinates, so x=130, y=70 falls in sector (2,1).
	/// </summary>
	public int GetSectorID(ushort x, ushort y)
	{
		ushort x2 = (ushort)((int)x / 64);
		ushort y2 = (ushort)((int)y / 64);
		return EdgeWorld.GetPointHash(x2, y2);
	}
	private void AddRiftToSector(Rift rift, ushort x, ushort y)
	{
		lock (this.riftsBySector)
		{
			int sectorID = this.GetSectorID(x, y);
			// A sector that already holds a rift keeps it and the new rift is not indexed.
			if (this.riftsBySector.ContainsKey(sectorID))
			{
				return;
			}
			this.riftsBySector.Add(sectorID, rift);
		}
	}
	private void RemoveRiftFromSector(Rift rift, ushort x, ushort y)
	{
		lock (this.riftsBySector)
		{
			int sectorID = this.GetSectorID(x, y);
			if (!this.riftsBySector.ContainsKey(sectorID))
			{
				return;
			}
			this.riftsBySector.Remove(sectorID);
		}
	}
	private Rift GetRiftInSector(ushort x, ushort y, int sectorIndex)
	{
		lock (this.riftsBySector)
		{
			if (sectorIndex < 0 || sectorIndex >= 9)
			{
				return null;
			}
			Rift result = null;
			// Negative sums wrap when cast to ushort, so a point at x=10 with offset -64 looks up
			// a sector near the far edge of the coordinate range.
			Point point = new Point(this.sectorNeighbours[sectorIndex].x + (int)x, this.sectorNeighbours[sectorIndex].y + (int)y);
			if (this.riftsBySector.TryGetValue(this.GetSectorID((ushort)point.x, (ushort)point.y), out result))
			{
				return result;
			}
		}
		return null;
	}
	public List<Rift> GetRifts()
	{
		return this.activeRifts;
	}
	/// <summary>
	/// Returns the first rift in the 3x3 block of sectors around the point, not only a rift at the
	/// exact point.
	/// </summary>
	public Rift getRift(float x, float y)
	{
		for (int i = 0; i < 9; i++)
		{
			Rift riftInSector = this.GetRiftInSector((ushort)x, (ushort)y, i);
			if (riftInSector != null)
			{
				return riftInSector;
			}
		}
		return null;
	}
	public void Draw(EffectDepth depth, int xstart, int ystart, int xrange, int yrange)
	{
		// Only the rift near the middle of the view range is drawn.
		Rift rift = this.getRift((float)(xstart + xrange / 2), (float)(ystart + yrange / 2));
		if (rift == null)
		{
			return;
		}
		rift.DrawSprites(depth);
	}
	/// <summary>
	/// Returns null when a rift sits in a neighbouring sector or a predefined event occupies the
	/// point; a created rift is indexed at once but only joins the active list on the next Update.
	/// </summary>
	public Rift CreateRift(string guid, ushort x, ushort y)
	{
		if (this.getRift((float)x, (float)y) != null)
		{
			return null;
		}
		if (this.world.predefinedEventManager.GetPredefinedEvent((int)x, (int)y) != null)
		{
			return null;
		}
		Rift rift = Rift.CreateRift(this.world, guid, x, y);
		if (rift != null)
		{
			this.addingRifts.Add(rift);
			this.AddRiftToSector(rift, (ushort)rift.Point.x, (ushort)rift.Point.y);
			if (gc.net.IsServer)
			{
				ENet.i.RegisterSubject(rift);
			}
		}
		return rift;
	}
	/// <summary>
	/// Queues and indexes the rift without the neighbourhood and event checks or network
	/// registration, and calls Created right away.
	/// </summary>
	public void ForceAdd(Rift rift)
	{
		this.addingRifts.Add(rift);
		this.AddRiftToSector(rift, (ushort)rift.Point.x, (ushort)rift.Point.y);
		rift.Created();
	}
	/// <summary>
	/// The sector is freed immediately, while the active list keeps the rift until the next Update.
	/// </summary>
	public void RemoveRift(Rift rift)
	{
		this.removingRifts.Add(rift);
		this.RemoveRiftFromSector(rift, (ushort)rift.Point.x, (ushort)rift.Point.y);
		if (gc.net.IsServer)
		{
			ENet.i.UnregisterSubject(rift);
		}
	}
	/// <summary>
	/// Reads the layout Save writes: a count byte, then per rift its GUID, two ushort coordinates
	/// and its custom data. Each rift goes through CreateRift, so a record that fails the
	/// neighbourhood checks is logged and dropped.
	/// </summary>
	public void Load(BinaryReader reader)
	{
		byte b = reader.ReadByte();
		for (int i = 0; i < (int)b; i++)
		{
			string guid = reader.ReadString();
			ushort x = reader.ReadUInt16();
			ushort y = reader.ReadUInt16();
			CustomData customData = new CustomData();
			customData.Load(reader);
			Rift rift = this.CreateRift(guid, x, y);
			if (rift != null)
			{
				rift.customData = customData;
				rift.PostLoad();
			}
			else
			{
                UnityEngine.Debug.Log(guid + "failed to create on Load");
			}
		}
	}
	public void Save(BinaryWriter writer)
	{
		lock (this.activeRifts)
		{
			// The count is written as one byte, so the layout holds at most 255 rifts.
			writer.Write((byte)this.activeRifts.Count);
			for (int i = 0; i < this.activeRifts.Count; i++)
			{
				Rift rift = this.activeRifts[i];
				writer.Write(rift.riftData.guid);
				writer.Write((ushort)rift.Point.x);
				writer.Write((ushort)rift.Point.y);
				rift.PreSave();
				rift.customData.Flush(writer);
			}
		}
	}
	public void Update()
	{
		if (!RiftManager.globa_enable)
		{
			return;
		}
		lock (this.activeRifts)
		{
			// Removals run before additions, so a rift queued in both lists in the same tick ends
			// up active.
			List<Rift> list = new List<Rift>(this.removingRifts);
			int j = 0;
			while (j < list.Count)
			{
				Rift rift = list[j];
				this.activeRifts.Remove(rift);
				rift.Removing();
				j++;
			}
			this.removingRifts.Clear();
			List<Rift> list2 = new List<Rift>(this.addingRifts);
			j = 0;
			while (j < list2.Count)
			{
				Rift rift2 = list2[j];
				this.activeRifts.Add(rift2);
				rift2.Adding();
				j++;
			}
			this.addingRifts.Clear();
			j = 0;
			while (j < this.activeRifts.Count)
			{
				Rift rift3 = this.activeRifts[j];
				rift3.Update();
				j++;
			}
		}
	}
}
