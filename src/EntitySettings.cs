/*
 * Carries the values that Entity.LoadSettings copies onto an entity. Unset fields fall back to
 * unit size, maxVel 100 on each axis and minBouceVelocity 40.
 */
using UnityEngine;

public class EntitySettings {
	public string name;
	public Vector2 spriteSize = new Vector2(1, 1);
	public Vector2 size = new Vector2(1, 1);
	public Vector2 offset;
	public Vector2 friction;
	public Vector2 maxVel = new Vector2(100, 100);
	public Vector2 velocity = Vector2.zero;
	
	public int zIndex;
	
	public float gravityFactor;
	public float bounciness = 0;
	public float minBouceVelocity = 40;
	
	public CollisionType mask;
	public CollisionType checkAgaints;
	public Collides collides;
}
