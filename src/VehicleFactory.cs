/*
 * Turns a VehicleData into a spawned Vehicle. A script behaviour is made by name through a factory
 * keyed "Vehicle", then the world spawns the entity with the data and script. On a server the
 * entity is registered with the network layer.
 */
using UnityEngine;

public class VehicleFactory
{
	private Factory<string, ScriptedEntityBehaviour> factory;

	public VehicleFactory()
	{
		factory = new Factory<string, ScriptedEntityBehaviour>("Vehicle");
	}

	public Vehicle Create(VehicleData data, World world, float x, float y)
	{
		ScriptedEntityBehaviour scriptBehaviour = null;
		if (data == null)
			return null;
		factory.Create(data.behaviour, out scriptBehaviour);
		Vehicle entity = (Vehicle)world.spawnEntity((int)EntityType.Vehicle, x, y, new ScriptedEntitySettings()
		{
			data = data,
			script = scriptBehaviour
		});
		entity.info.worldID = world.worldID;
		entity.info.position = new Vector2(x, y);
		if (gc.net.IsServer)
			gc.net.RegisterSubject(entity);
		return entity;
	}

	public ScriptedEntityBehaviour CreateScriptBehaviour(string behaviour)
	{
		ScriptedEntityBehaviour scriptBehaviour = null;
		// Returns null when the factory can't build a behaviour for that name.
		if (!factory.Create(behaviour, out scriptBehaviour))
			return null;
		return scriptBehaviour;
	}
}
