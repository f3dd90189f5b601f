using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// tests sharing the Unity scene and FrameLoop's static state run one at a time
/// </summary>
[CollectionDefinition("Unity scene", DisableParallelization = true)]
public class UnitySceneCollection { }

[Collection("Unity scene")]
public class UnityLoopTests
{
	[Fact]
	public void CameraLayersDrawOncePerFrameBackToFrontByName()
	{
		FrameLoop.Reset();
		var drawn = new List<string>();
		// made out of order, so the drawn order comes from the cameras: depths 10, 11, 12 and the
		// names sort the same way
		foreach (var (name, depth) in new[] { ("UICamera", 12), ("BackCamera", 10), ("Default Camera", 11) })
		{
			var go = new GameObject(name, typeof(Camera), typeof(cameraCallback));
			go.GetComponent<Camera>().depth = depth;
			go.GetComponent<cameraCallback>().renderCallback += drawn.Add;
		}
		FrameLoop.Step(1f / 60);
		Assert.Equal(new[] { "BackCamera", "Default Camera", "UICamera" }, drawn);
	}
}
