using UnityEngine;

/// <summary>
/// Base for rift scripts. Every hook is a no-op or neutral default, so a subclass overrides only
/// what it needs.
/// </summary>
public class RiftBehaviour
{
	public Rift rift;

	public virtual bool IsBlockingFormation(int x, int y)
	{
		return false;
	}

	/// <summary>
	/// Null makes Rift.Name fall back to the data name or guid.
	/// </summary>
	public virtual string GetName()
	{
		return null;
	}

	public virtual string GetGoal()
	{
		return null;
	}

	public virtual int GetPhase()
	{
		// Needs rift to be set first.
		return rift.Phase;
	}

	//Called when rift is created -- useful for cross script comms
	public virtual void OnCreate()
	{

	}

	public virtual void OnAdd()
	{

	}

	public virtual void OnRemove()
	{

	}

	public virtual void OnUpdate()
	{

	}

	public virtual void OnMove()
	{

	}

	public virtual void OnPreSave()
	{
		//save custom data for daemon here
	}

	public virtual void OnPostLoad()
	{
		//load custom data for daemon here
	}

	public virtual bool IsOverrideTile(bool foreground, ushort x, ushort y)
	{
		return false;
	}

	public virtual TerrainType GetOverrideTile(bool foreground, ushort x, ushort y)
	{
		return TerrainType.Empty;
	}

	public virtual TileState GetOverrideState(ushort x, ushort y)
	{
		return TileState.None;
	}
}
