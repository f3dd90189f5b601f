// Stand-ins for the camera image-effect scripts the game adds to its cameras (Unity's Standard Assets
// image effects and a pixel-perfect camera script; global namespace, as the game names them): plain
// components that keep the settings they are given and draw nothing.
using UnityEngine;

public class PixelPerfectCamera : MonoBehaviour
{
}

public class AntialiasingAsPostEffect : MonoBehaviour
{
}

public class FastBloom : MonoBehaviour
{
}

public class Blur : MonoBehaviour
{
}

public class BlurEffect : MonoBehaviour
{
}

public class ScreenOverlay : MonoBehaviour
{
	public enum OverlayBlendMode
	{
		Overlay
	}

	public OverlayBlendMode blendMode = OverlayBlendMode.Overlay;
	public float intensity = 1f;
	public Texture2D texture;
}
