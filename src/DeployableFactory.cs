/*
 * Maps behaviour names from data to deployable scripts registered under "Deployables", spawns
 * Deployable entities with them and, on the server, registers them for networking. Create returns
 * null if the data is null or the behaviour name is unknown. CreateScriptBehaviour alone is used
 * when a client rebuilds a deployable from an Add packet.
 */
using UnityEngine;
public class DeployableFactory
{
	private Factory<string,ScriptedEntityBehaviour> factory;

	public DeployableFactory()
	{
		factory = new Factory<string, ScriptedEntityBehaviour>("Deployables");
	}
	
	public Deployable Create(DeployableData data, World world, float x, float y)
	{
		ScriptedEntityBehaviour eBehaviour = null;
		
		if (data == null)
		{
			return null;
		}
		
		if (!factory.Create(data.behaviour, out eBehaviour))
		{
			return null;
		}
		
		// Assumes the world returns a Deployable for this entity type.
		Deployable deployable = (Deployable)world.spawnEntity((int)EntityType.Deployable,x,y,
		                                                      new ScriptedEntitySettings {data = data, script = eBehaviour});
		// Set before registering, since the Add packet writes this world id.
		deployable.info.worldID = world.worldID;
		if (gc.net.IsServer)
		{
			gc.net.RegisterSubject(deployable);
		}

		return deployable;
	}

	public ScriptedEntityBehaviour CreateScriptBehaviour(string behaviour)
	{
		ScriptedEntityBehaviour eBehaviour = null;
		if (!factory.Create(behaviour, out eBehaviour))
		{
			return null;
		}
		else
		{
			return eBehaviour;
		}
	}
}
