/*
 * Debug view for planetoid shapes. At Start it creates a 12-sided planetoid in a 1000 by 600
 * region. It then draws the outline, a cube at the mouse that is red inside and green outside, and
 * markers at the closest edge's endpoints. A label shows the nearest side angle and edge length.
 * It needs a Camera on the same GameObject to map the mouse into world space.
 */
using UnityEngine;

public class planetoidTest : MonoBehaviour
{
    Planetoid planetoid;

    void Start()
    {
        planetoid = new Planetoid(0, new System.Random(), Biome.ProtoLife, 12, new Rect(0, 0, 1000, 600));
    }

    void OnDrawGizmos()
    {
        if (planetoid != null)
        {
            planetoid.OnGizmoDraw();

            Vector2 mouse = (Vector2)GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);

            if (planetoid.PointInPolygon(mouse))
                Gizmos.color = Color.red;
            else
                Gizmos.color = Color.green;

            Gizmos.DrawCube(mouse, Vector2.one);

            // The closest edge comes packed as two points: x, y is the first end and z, w the
            // second.
            Vector4 edge = planetoid.getPolygon().GetClosestEdge(mouse);
            Vector2 p1 = new Vector2(edge.x, edge.y);
            Vector2 p2 = new Vector2(edge.z, edge.w);

            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(p1, 2.0f);
            Gizmos.DrawSphere(p2, 2.0f);
        }
    }

    void OnGUI()
    {
        if (planetoid == null)
            return;

        Vector2 worldMouse = (Vector2)GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
        Vector2 mouse = Input.mousePosition;
        // GUI space has its origin at the top, so y is flipped; the label sits 20 pixels above the
        // cursor.
        mouse.y = Screen.height - mouse.y;
        Rect out_text = new Rect(mouse.x, mouse.y - 20, 300, 100);

        Polygon poly = planetoid.getPolygon();
        GUI.Label(out_text, poly.getNearestSideAngle(worldMouse) + " " + poly.getNearestEdgeLength(worldMouse));
    }
}
