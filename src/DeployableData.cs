/*
 * Deployable settings read from JSON through the base class getters, with a default for each
 * missing key: range 5, lifetime 60, health 25, damage 1 to 5, size (1,2) and offset (-0.5,-1).
 * The sound names keep whatever getString leaves when a key is absent.
 */
using UnityEngine;
using LitJson;

[FactoryAttribute("Tangibles", "deployable")]
public class DeployableData : SpritedData
{
	public float nearEntityRange;
	public float lifeTime;
	public int health;
	public int minDamage = 1;
	public int maxDamage = 5;
	/// <summary>
	/// When true, Deployable.LoadSettings moves the entity to the enemy faction.
	/// </summary>
	public bool enemyFaction;
	public string loopSound;
	public string landSound;
	/// <summary>
	/// Copied into the entity's size in Deployable.LoadSettings.
	/// </summary>
	public Vector2 size;
	public Vector2 offset;
	
	public DeployableData(JsonData json) : base(json)
	{
		if (!getFloat(json,"nearEntityRange",out nearEntityRange)) nearEntityRange = 5;
		if (!getFloat(json,"lifeTime",out lifeTime)) lifeTime = 60;
		
		if (!getInt(json,"health",out health)) health = 25;
		
		if (!getInt(json,"minDamage",out minDamage)) minDamage = 1;
		if (!getInt(json,"maxDamage",out maxDamage)) maxDamage = 5;

		getString(json,"loopSound",out loopSound);
		getString(json,"landSound",out landSound);
		//--fixed size to add animation size/offset per sprite
		if (!getVector2(json,"size",out size))
			size = new Vector2(1,2);
		if (!getVector2(json,"offset",out offset))
			offset = new Vector2(-0.5f,-1);
	}
}
