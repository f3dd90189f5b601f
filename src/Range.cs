using System;

// a min/max span, as the resource rules give them
[Serializable]
public struct Range {
	public float min;
	public float max;

	public Range (float min, float max) {
		this.min = min;
		this.max = max;
	}
}
