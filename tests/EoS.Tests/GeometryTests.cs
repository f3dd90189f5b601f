using UnityEngine;
using Xunit;

public class GeometryTests
{
	[Fact]
	public void PolygonPointDepthIsDistanceToNearestEdgeSignedByInside()
	{
		// A 10 by 10 square; depth is positive inside and negative outside.
		var square = new Polygon { sides = 4, verts = new[] { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(0, 10) } };
		Assert.Equal(3f, square.GetPointDepth(new Vector2(3, 5)), 3);
		Assert.Equal(-3f, square.GetPointDepth(new Vector2(13, 5)), 3);
		// The nearest point is the corner (10, 10), at sqrt(3² + 4²) = 5.
		Assert.Equal(-5f, square.GetPointDepth(new Vector2(13, 14)), 3);
	}
}
