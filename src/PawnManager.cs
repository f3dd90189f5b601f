/*
 * Creates pawns for one IPawnMaster and keeps them in creation order. OnPawnCreated is called only
 * when creation succeeded, and a null result is handed back unchanged.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

public class PawnManager {
    private IPawnMaster master;
    private LinkedList<Pawn> pawns = new LinkedList<Pawn>();

    public PawnManager(IPawnMaster master) {
        this.master = master;
    }

    public Pawn CreatePawn(string pawnGUID, Vector2 position, string uniqueName) {
        Pawn pawn = Pawn.CreatePawn(master, pawnGUID, position, uniqueName);
        if (pawn != null) {
            pawns.AddLast(pawn);
            master.OnPawnCreated(pawn);
        }
        return pawn;
    }
}
