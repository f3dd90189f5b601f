/// <summary>
/// Five sky layer modes; FullScreen is 0 and so the default.
/// </summary>
public enum SkyLayerMode
{
	FullScreen,
	Repeating,
	Static,
	HorizontalParallaxing,
	VerticalParallaxing
}
