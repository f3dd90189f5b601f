/*
 * Owner contract for pawns: it holds a PawnManager, receives a hook for each pawn's draw,
 * creation, kill, update, fixed update, damage, murder and check, and reports its world and
 * position; OnPawnDamaged returns an int.
 */
using UnityEngine;

public interface IPawnMaster
{
	PawnManager PawnManager { get; }

	void OnPawnDraw(Pawn pawn);

	void OnPawnCreated(Pawn pawn);

	void OnPawnKilled(Pawn pawn);

	void OnPawnUpdate(Pawn pawn);

	void OnPawnFixedUpdate(Pawn pawn);

	int OnPawnDamaged(Pawn pawn, int amount);

	void OnPawnMurdered(Pawn pawn, Entity murderer);

	void OnPawnCheck(Pawn pawn, Entity check);

	EdgeDynamicWorld GetPawnMasterWorld();

	Vector2 GetPawnMasterPosition();
}
