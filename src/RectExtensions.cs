/// <summary>
/// Extension that tests two Rects with Rect.Overlaps under the name Intersect.
/// </summary>
public static class RectExtensions {

    public static bool Intersect(this UnityEngine.Rect rectA, UnityEngine.Rect rectB) {
		return rectA.Overlaps(rectB);
	}

}
