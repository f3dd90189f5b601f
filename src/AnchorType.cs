/// <summary>
/// Ten anchor positions: Parent, then nine camera-relative points from the upper-left corner to the
/// lower-right.
/// </summary>
public enum AnchorType
{
	Parent,
	CameraUpperLeft,
	CameraUpperMiddle,
	CameraUpperRight,
	CameraMiddleLeft,
	CameraMiddleCenter,
	CameraMiddleRight,
	CameraLowerLeft,
	CameraLowerCenter,
	CameraLowerRight
}
