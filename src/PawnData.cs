/*
 * Creature data for pawns, plus a "standable" JSON flag that makes Pawn collide as fixed.
 */
using LitJson;
using UnityEngine;

[Factory("Tangibles", "pawn")]
public class PawnData : CreatureData {

    public bool standable;

    public PawnData(JsonData json) : base(json) {
        TangibleData.getBoolean(json, "standable", out standable);
    }
}
