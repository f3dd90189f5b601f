using UnityEngine;

// Unity-style helpers on System.Random: int ranges exclude max, float ranges include it
public static class RandomExtensions {
	public static int Range (this System.Random random, int min, int max) {
		return max <= min ? min : random.Next(min, max);
	}

	public static float Range (this System.Random random, float min, float max) {
		return min + (float)random.NextDouble() * (max - min);
	}

	public static float Float (this System.Random random) {
		return (float)random.NextDouble();
	}

	public static int RandomIndex (this System.Random random, int length) {
		return random.Next(length);
	}

	// a unit vector pointing a random way
	public static Vector2 Direction (this System.Random random) {
		float angle = (float)(random.NextDouble() * System.Math.PI * 2);
		return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
	}
}
