/*
 * Four float fields x, y, nx and ny, each zero by default.
 */
using UnityEngine;

public struct Slope
{
	public float x, y, nx, ny;
}
