/*
 * Holds a placeable GUID with minimum and maximum counts as plain fields, with no logic.
 */
using UnityEngine;

public class PlaceableRequirement 
{
    public string placeableGUID;
    public int min;
    public int max;
}
