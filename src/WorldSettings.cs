/*
 * Holds world creation settings; gravity defaults to 30 when unset.
 */
using UnityEngine;

public class WorldSettings {
  public string name;
  public EntityData[] entities;
  public int width, height;
  public bool unthreaded;
  public float gravity = 30.0f;
}
