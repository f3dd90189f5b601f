/*
 * Members an aggro target exposes; ZombieAttack reads GetPosition of the most hated one to steer
 * and to decide jumps.
 */
using UnityEngine;

public interface IAggroTarget
{
	bool IsTargetable();

	Vector2 GetPosition();

	int GetFactionID();

	World GetWorld();

	EoSEntity GetEoSEntity();

	int GetPlaceableUID();

	float GetStealthModifier();
}
