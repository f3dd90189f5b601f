/*
 * Polygon test that builds a 40-vertex shape in a 300x100 rectangle and flattens the
 * downward-facing vertices in its second half to one level. It draws the shape as gizmos, logs the
 * depth of clicked points and regenerates on R.
 */
using UnityEngine;

public class testPolygon : MonoBehaviour {


    System.Random random;
    Polygon polygon;
    public int seed = 321312321;

	void Start () {
        random = new System.Random();

        GeneratePolygon();

	}

    void GeneratePolygon()
    {
        int res = 40;
        polygon = new Polygon(res, new Rect(0,0, 300, 100), random, .5, .75, 5, 10);


        float maxv = float.MaxValue;
        // Scans indices res/2 to res-2, that is 20 to 38, for the smallest y among vertices whose
        // normal points down.
        for(int i=res/2; i <  res-1; i ++)
        {
            if(polygon.normals[i].y < 0 && polygon.verts[i].y< maxv)
                maxv = polygon.verts[i].y;
        }
        
        // Those vertices are set to that y and given a straight-down normal, so the stretch
        // becomes flat.
        for(int i=res/2; i <  res-1; i ++)
        {
            if(polygon.normals[i].y < 0 )
            {
                polygon.verts[i].y = maxv;
                polygon.normals[i] = new Vector2( 0 ,-1);
            }
        }
    }

    void OnDrawGizmos()
    {
        if (polygon != null)
            polygon.OnGizmoDraw();
    }
	
	// Update is called once per frame
	void Update () 
    {
        if(Input.GetMouseButtonDown(0))
        {
            // Reads the Camera on this same object.
            Vector2 pos = (Vector2)GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
            Debug.Log( polygon.GetPointDepth(pos) );
        }


        if( Input.GetKeyUp(KeyCode.R) )
        {
            GeneratePolygon();
        }
	}
}
