public static class FastMath {
	public static float lerpFloat (float from, float to, float t) {
		return from + (to - from) * t;
	}
}
