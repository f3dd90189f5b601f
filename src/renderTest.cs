/*
 * After the camera renders, draws one white quad with the assigned material at the mouse's world
 * position, using the public flip, pivot and rotation settings.
 */
using UnityEngine;

public class renderTest : MonoBehaviour
{
    public Material mat;
    public float rotation;
    public Vector2 pivot;
    public bool flip;

    void Start()
    {

    }

    void Update()
    {

    }

    void OnPostRender()
    {
        GL.Begin(GL.QUADS);
        GL.Color(Color.white);

        mat.SetPass(0);

        WorldRenderer.DrawSprite((Vector2)this.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition), Vector2.one, new Vector2(0f, 0f), new Vector2(1f, 1f),
                                 flip, pivot, rotation, -1f, false);

        GL.End();
    }
}
