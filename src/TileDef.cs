/*
 * A plain value holding two corner points as four floats and a solid flag, all set by the
 * constructor.
 */
using UnityEngine;

public struct TileDef {
    public float x1;
    public float y1;
    public float x2;
    public float y2;
    public bool solid;

    public TileDef ( float x1 , float y1 , float x2 , float y2 , bool solid  ) {
        this.x1 = x1;
        this.y1 = y1;
        this.x2 = x2;
        this.y2 = y2;
        this.solid = solid;
    }
}
