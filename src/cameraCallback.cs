/*
 * Unity calls OnPostRender after this camera draws, and the camera's GameObject name is then
 * passed to renderCallback if one is set.
 */
using UnityEngine;

public class cameraCallback : MonoBehaviour {

	public OnCameraDraw renderCallback;

	void OnPostRender()
	{
		if(renderCallback != null)
			renderCallback(this.gameObject.name);
	}
}
