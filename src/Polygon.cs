/*
 * Builds a random star-shaped polygon inside a rectangle and answers geometric queries on it:
 * whether a point is inside, the distance to the nearest edge, which edge that is, and a signed
 * depth. The generating constructor gets vertices from MakeRandomPolygon, then in one pass derives
 * the edge normals, the vertex bounding box and the vertex average. Later queries walk edge i from
 * verts[i] to the next vertex, wrapping the last back to vertex 0, so verts, normals and sides
 * must stay the same length.
 */
using UnityEngine;
using System;

public class Polygon {
  public int sides;
  public Rect bounds;
  /// <summary>
  /// Starts as a copy of bounds and only grows, so it covers both bounds and every vertex.
  /// </summary>
  public Rect vertBounds;
  public Vector2[] verts;
  /// <summary>
  /// normals[i] belongs to the edge from verts[i] to the next vertex, not to the vertex itself.
  /// </summary>
  public Vector2[] normals;
  /// <summary>
  /// Mean of the vertex positions, not the area centroid; it is summed from zero and divided by
  /// sides at the end.
  /// </summary>
  public Vector2 middle;

  public Polygon() {
  
  }

  /// <summary>
  /// Copies verts and normals into new arrays, so extruding the copy leaves the source unchanged;
  /// vertBounds is not copied and keeps its default.
  /// </summary>
  public Polygon(Polygon source) {
    sides = source.sides;
    bounds = source.bounds;
    verts = new Vector2[sides];
    for (int i = 0; i < sides; i ++) {
      verts[i] = source.verts[i];
    }
    normals = new Vector2[sides];
    for (int i = 0; i < sides; i ++) {
      normals[i] = source.normals[i];
    }
    middle = source.middle;
  }

  /// <summary>
  /// All seven arguments are passed on, so these defaults, not those of MakeRandomPolygon, apply.
  /// </summary>
  public Polygon(int sides, Rect bounds, System.Random random, double min_radius = 0.5, double max_radius = 0.75, double min_weight = 5f, double max_weight = 10f) {
    this.bounds = bounds;
	  this.sides = sides;
	  verts = MakeRandomPolygon(sides, bounds, random, min_radius, max_radius, min_weight, max_weight);
	  normals = new Vector2[sides];
	  vertBounds = new Rect(bounds);

    for (int i = 0; i < sides; i ++) {
      Vector2 v1 = verts[i];
      Vector2 v2 = new Vector2();
      
	    middle += v1;
	    if (i+1 == sides) {
	      v2 = verts[0];
	    } else {
	      v2 = verts[i+1];
	    }

	    // Get spanning bounds
	    if (v1.x < vertBounds.xMin) vertBounds.xMin = v1.x;
	    if (v1.x > vertBounds.xMax) vertBounds.xMax = v1.x;
	    if (v1.y < vertBounds.yMin) vertBounds.yMin = v1.y;
	    if (v1.y > vertBounds.yMax) vertBounds.yMax = v1.y;

	    // Get normals
	    Vector2 normal = new Vector2(-(v1.y - v2.y), v1.x - v2.x);
	    // The edge direction (dx, dy) becomes (dy, -dx), a clockwise quarter turn; since vertices
	    // are placed with increasing angle (counterclockwise with y up), it points away from the
	    // centre. Example: edge (1,0) to (0,1) gives (1,1) before normalising.
	    normals[i] = normal.normalized;
    }

    middle = middle/sides;
  }

  /// <summary>
  /// Moves each vertex along the normal of the edge that starts at it, outward for a positive
  /// amount; normals, middle and vertBounds keep their values.
  /// </summary>
  public void Extrude(float amount) {
    for (int i = 0; i < verts.Length; i ++) {
      verts[i] = verts[i] + normals[i]*amount;
    }
  }

  public void OnGizmoDraw() {
    for (int i = 0; i < sides; i ++) {
      Vector2 v1 = verts[i];
      Vector2 v2 = new Vector2();
      if (i+1 == sides) {
        v2 = verts[0];
      } else{
        v2 = verts[i+1];
      }

      Vector2 middle = v1 + (v2-v1)*0.5f;

      Gizmos.color = Color.blue;
      // Blue rays of length 5 show each edge's normal from the edge midpoint; edge colour fades
      // from green at edge 0 towards red.
      Gizmos.DrawRay(middle, normals[i]*5);
      Gizmos.color = Color.Lerp(Color.green, Color.red, (float)i/sides);
      Gizmos.DrawLine(v1, v2);
    }
    // Here middle is the field, the vertex average, because the loop's local of that name is out
    // of scope.
    Gizmos.DrawCube(new Vector3(middle.x, middle.y), Vector2.one);
  }

  public bool PointInside(Vector2 point) {
   return PointInPolygon(point, verts);
  }

  // returns the shortest distance between a point and a polygon
  public float DistanceFromPolygon(Vector2 point) {
    float shortestDistance = float.MaxValue;
    for (int i = 0; i < sides; i ++) {
      Vector2 v1 = verts[i];
      Vector2 v2 = new Vector2();
      if (i+1 == sides) {
        v2 = verts[0];
      } else {
        v2 = verts[i+1];
      }

      float dist = DistanceFromLine(v1, v2, point);
      if (shortestDistance > dist) {
        shortestDistance = dist;
      }
    }

    return shortestDistance;
  }

  public float getNearestSideAngle(Vector2 point) {
    int side = getNearestSide(point);
    // Returns |normals[side].x|, the absolute cosine between the nearest edge's normal and the x
    // axis: 0 for a horizontal edge, 1 for a vertical one.
    return Mathf.Abs(Vector2.Dot(normals[side], Vector2.right));
  }

  public float getNearestEdgeLength(Vector2 point) {
    Vector4 edge = GetClosestEdge(point);

    Vector2 v1 = new Vector2(edge.x, edge.y);
    Vector2 v2 = new Vector2(edge.z, edge.w);

    return Vector2.Distance(v1, v2);
  }

  /// <summary>
  /// Same edge walk as DistanceFromPolygon but keeps the index; on equal distances the lower index
  /// wins.
  /// </summary>
  public int getNearestSide(Vector2 point) {
    int nearestSide = 0;
    float shortestDistance = float.MaxValue;
    for (int i = 0; i < sides; i ++) {
      Vector2 v1 = verts[i];
      Vector2 v2 = new Vector2();
      if (i+1 == sides) {
        v2 = verts[0];
      } else {
        v2 = verts[i+1];
      }

      float dist = DistanceFromLine(v1, v2, point);
      if (shortestDistance > dist) {
        shortestDistance = dist;
        nearestSide = i;
      }
    }

    return nearestSide;
  }

  /// <summary>
  /// Packs the nearest edge as (x, y) = start and (z, w) = end; ties keep the first edge found, and
  /// with no sides the result is all zeros.
  /// </summary>
  public Vector4 GetClosestEdge(Vector2 point) {
    Vector4 vert = Vector4.zero;
    float shortestDistance = float.MaxValue;
    for (int i = 0; i < sides; i ++) {
      Vector2 v1 = verts[i];
      Vector2 v2 = new Vector2();
      if (i+1 == sides) {
        v2 = verts[0];
      } else {
        v2 = verts[i+1];
      }

      float dist = DistanceFromLine(v1, v2, point);
      if (shortestDistance > dist) {
        shortestDistance = dist;
        vert.x = v1.x;
        vert.y = v1.y;
        vert.z = v2.x;
        vert.w = v2.y;
      }
    }

    return vert;
  }

  /// <summary>
  /// Positive inside, negative outside, with magnitude the distance to the nearest edge.
  /// </summary>
  public float GetPointDepth(Vector2 point) {
    if (!PointInside(point)) {
      return -DistanceFromPolygon(point);
    } else {
      return DistanceFromPolygon(point);
    }
  }

  public float GetMaxDepth() {
    float shortestDistance = float.MaxValue;
    for (int i = 0; i < sides; i ++) {
      Vector2 v1 = verts[i];
      // Pairs vertex i with one about half way round, index i + sides/2 wrapped by Mathf.Repeat
      // into [0, sides-1). With 6 sides, i = 0 pairs with 3 and i = 4 with Repeat(7, 5) = 2.
      Vector2 v2 = verts[(int)Mathf.Repeat(i+sides/2, sides-1)];

      float dist = (v1-v2).sqrMagnitude;
      if (shortestDistance > dist) {
        shortestDistance = dist;
      }
    }
    // Squared lengths are compared to avoid a square root per pair; half of the shortest span is
    // returned.
    return Mathf.Sqrt(shortestDistance)/2;
  }
  
  // Shortest distance between a line segment and a point
  private float DistanceFromLine(Vector2 start, Vector2 end, Vector2 point) {
    float length = (start - end).sqrMagnitude;
    // A zero-length segment is a single point.
    if (length == 0.0) return Vector2.Distance(point, start);
    // t is the projection of point onto the segment as a fraction of its length; outside 0..1 the
    // nearer endpoint is used. Segment (0,0) to (10,0) with point (5,3) gives t = 0.5, projection
    // (5,0), distance 3; point (-2,0) gives t = -0.2 and distance 2.
    float t = Vector2.Dot (point - start, end - start) / length;
    if (t < 0) return Vector2.Distance (point, start);
    if (t > 1) return Vector2.Distance (point, end);
    Vector2 projection = start + t*(end - start);
    return Vector2.Distance (point, projection);
  }

  // Return randomly generated simple polygon with a given number of vertices. 
  public static Vector2[] MakeRandomPolygon(int num_vertices, Rect bounds, System.Random worldRand, double min_radius = 0.65, double max_radius = 0.85, double min_weight = 5f, double max_weight = 10f) {
    // Pick radii for the vertices.
    double[] radii = new double[num_vertices];
    for (int i = 0; i < num_vertices; i++) {
      // Vertices with index above num_vertices/2 take max_radius, the others a random radius in
      // [min_radius, max_radius); with 4 vertices only vertex 3 is fixed.
      if (i > num_vertices/2) {
        radii[i] = max_radius;
      } else {
        radii[i] = min_radius + worldRand.NextDouble()*(max_radius - min_radius);
      }
    }

    // Pick weights for the vertices. weights[i] is the weight of 
    // the angle between edges i and i + 1, so edge i goes from 
    // vertex i to vertex i + 1. 
    double[] weights = new double[num_vertices];
    double total_weight = 0f;
    for (int i = 0; i < num_vertices; i++) {
      weights[i] = min_weight + worldRand.NextDouble()*(max_weight - min_weight);
      total_weight += weights[i];
    }

    // Calculate central angles.
    double[] angles = new double[num_vertices];
    // Scales weights so the central angles sum to a full turn: weights 5, 10, 5, 10 (total 30)
    // give π/3, 2π/3, π/3, 2π/3.
    double weight_to_angle = 2*Math.PI / total_weight;
    for (int i = 0; i < num_vertices; i++) {
      angles[i] = weights[i] * weight_to_angle;
    }

    // "points" holds the polygon's vertices.
    Vector2[] points = new Vector2[num_vertices];
    float xRad = bounds.width/2;
    float yRad = bounds.height/2;
    float xPos = (float)(bounds.x+bounds.width/2);
    float yPos = (float)(bounds.y+bounds.height/2);

    // Add the vertices.
    double theta = 0f;
    for (int i = 0; i < num_vertices; i++) {
      // Each vertex lies on an ellipse spanning bounds, scaled by its radius, starting at angle 0
      // right of the centre; the offset is truncated to a whole number. Width 100 and radius 0.5
      // put vertex 0 at centre x + 25.
      points[i] = new Vector2(xPos + (int)((xRad)*radii[i]*Math.Cos(theta)), yPos + (int)((yRad)*radii[i]*Math.Sin(theta)));
      theta += angles[i];
    }

    return points;
  }

  public static bool PointInPolygon(Vector2 p, Vector2[] poly) {
    Vector2 p1, p2;

    bool inside = false;

    // Fewer than three vertices enclose no area, so the answer is false.
    if (poly.Length < 3) {
      return inside;
    }

    // Vertices are truncated to whole numbers, so the test runs on an integer copy of the outline,
    // starting with the closing edge from the last vertex.
    Vector2 oldPoint = new Vector2((int)poly[poly.Length - 1].x, (int)poly[poly.Length - 1].y);

    // Even-odd test: an edge counts when p.x lies in its half-open x range, which (newPoint.x <
    // p.x) == (p.x <= oldPoint.x) checks, and the edge passes above p, checked by a cross product
    // in long to avoid overflow; vertical edges never count, and each counted edge flips inside.
    for (int i = 0; i < poly.Length; i ++) {
      Vector2 newPoint = new Vector2((int)poly[i].x, (int)poly[i].y);

      if (newPoint.x > oldPoint.x) {
        p1 = oldPoint;
        p2 = newPoint;
      } else {
        p1 = newPoint;
        p2 = oldPoint;
      }

      // edge "open" at left end 
      if (newPoint.x < p.x == p.x <= oldPoint.x && ((long)p.y - (long)p1.y) * (long)(p2.x - p1.x)
          < ((long)p2.y - (long)p1.y) * (long)(p.x - p1.x)) {
        inside = !inside;
      }
      
      oldPoint = newPoint;
    }

    return inside; 
  }

}
