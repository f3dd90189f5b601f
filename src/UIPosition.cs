/*
 * Plain holder of three strings named my, at and of.
 */
using UnityEngine;

public class UIPosition
{
    public string my;
    public string at;
    public string of;
}
