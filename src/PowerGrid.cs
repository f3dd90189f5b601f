/*
 * Holds saved power link data: PowerGridAssignment pairs a source (fx, fy, findex) with a target
 * (tx, ty, tindex), and PowerNodeSave reads a node's custom data and its linked slots.
 */
using UnityEngine;
using System.IO;

public class PowerGridAssignment {
  public ushort fx = 0;
  public ushort fy = 0;
  public int findex = 0;

  public ushort tx = 0;
  public ushort ty = 0;
  public int tindex = 0;
}

public class PowerNodeSave {
  public CustomData customData = new CustomData();
  public int[] nodeHashes = null; 
  public int[] nodeIndexes = null;

  public PowerNodeSave(BinaryReader reader) {
    ((CustomData)customData).Load(reader);

    // After the count, each slot has a hash and, only when nonzero, a byte index; empty slots stay
    // 0 in both arrays.
    int nodeCount = reader.ReadInt32();
    nodeHashes = new int[nodeCount];
    nodeIndexes = new int[nodeCount];
    for (int i = 0; i < nodeHashes.Length; i ++) {
      int nHash = reader.ReadInt32();

      if (nHash != 0) { // nodehashes with value 0 never get written, same is for nodeindexes
        int nIndex = (int)reader.ReadByte();
        nodeHashes[i] = nHash;
        nodeIndexes[i] = nIndex;
      }
    }
  }
}
