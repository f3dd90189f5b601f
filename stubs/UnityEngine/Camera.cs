// Stand-in for Unity's UnityEngine.Camera: renders nothing but keeps its settings; FrameLoop sends
// OnPostRender to each enabled camera's scripts in depth order. Points map as for an orthographic camera
// looking along +z from its transform's position.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public RenderTexture targetTexture;

		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public float aspect { get { return pixelWidth / (float)pixelHeight; } }

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float unitsPerPixel = 2f * orthographicSize / pixelHeight;
			return new Vector3(c.x + (p.x - pixelWidth * 0.5f) * unitsPerPixel, c.y + (p.y - pixelHeight * 0.5f) * unitsPerPixel, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float pixelsPerUnit = pixelHeight / (2f * orthographicSize);
			return new Vector3((p.x - c.x) * pixelsPerUnit + pixelWidth * 0.5f, (p.y - c.y) * pixelsPerUnit + pixelHeight * 0.5f, p.z - c.z);
		}
	}
}
