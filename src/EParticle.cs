/*
 * Holds the full state of one particle: motion vectors, colour and fade, spin, scale, lifetime,
 * emitter and image, and optional bounce physics settings. Init sets the motion, appearance and
 * lifetime fields from its arguments. It leaves animationFrames, physicsSize, setAnimationFrame
 * and the physics fields as they were.
 */
using UnityEngine;

public class EParticle
{
	public Vector2 position;
	public Vector2 velocity;
	public Vector2 acceleration;
	public Vector2 animationFrames;
	public Vector2 physicsSize;
	
	public Color color;
	
	public float alpha;
	public float deltaAlpha;
	public float roll;
	public float deltaRoll;
	public float scale;
	public float deltaScale;
	public float lifeTime;
	public float totalLifeTime;
	public float creationTime;
	
	public int emitterID;
	public Image image;
	public int setAnimationFrame;
	
	//physics settings? move these to image eventually
	public bool physics;
	public float bounciness;
	public float minBounceVelocity;
	public float gravity;
	public float friction;
	
	public bool drawBatched;
	
	public void Init( Vector2 position, Vector2 velocity, Vector2 acceleration, Color color, float spawnAlpha, float deathAlpha, 
	                  float roll, float deltaRoll, float scale, float deltaScale, float lifeTime, float creationTime, int emitterID,
	                 Image image )
	{
		this.position = position; 
		
		this.velocity = velocity;
		
		this.acceleration = acceleration;
		
		this.color = color;
		
		this.alpha = spawnAlpha;
		// Rate of alpha change per unit of lifetime, so alpha moves from spawnAlpha to deathAlpha
		// over lifeTime; e.g. 1 to 0 over 2 gives -0.5. A lifeTime of 0 makes this float division
		// infinite or NaN.
		this.deltaAlpha = (deathAlpha-spawnAlpha) / lifeTime;
		
		this.roll = roll;
		this.deltaRoll = deltaRoll;
		
		this.scale = scale;
		this.deltaScale = deltaScale;
		
		this.lifeTime = lifeTime;
		// A second copy of the starting lifetime, kept apart from lifeTime.
		this.totalLifeTime = lifeTime;
		
		this.creationTime = creationTime;
		
		this.emitterID = emitterID;
		
		this.image = image;
		
		// Cleared on every Init.
		this.drawBatched = false;
	}
}
