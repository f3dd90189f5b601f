/*
 * Builds textured quads for sprites. DrawSpriteBatch appends four vertices and four UVs to
 * caller-owned lists, and DrawSprite emits them at once through Unity's immediate-mode GL calls.
 * Both share the same corner, pivot, rotation and texture-inset maths. Corners come out in the
 * order bottom-left, bottom-right, top-right, top-left.
 */
using UnityEngine;
public class WorldRenderer
{
    /// <summary>
    /// Appends one quad: four vertices and four UVs in matching order. p is where a zero pivot puts
    /// the bottom-left corner, s is the full size, and rotation is in degrees about the z axis.
    /// </summary>
    public static void DrawSpriteBatch(BetterList<Vector3> verts, BetterList<Vector2> uvs, Vector2 p, Vector2 s, Vector2 d, Color color, Vector2 uvPosition, Vector2 uvScale, bool flipped, Vector2 pivot, float rotation, float fudgeOverride = -1f, bool flipY = false)
    {
        // Halves s to half-extents and shifts the pivot by them. With p = (10,10), s = (2,2) and
        // pivot (0,0), the pivot becomes (1,1) and the corners span (10,10) to (12,12).
        s *= 0.5f;
        pivot.x += s.x;
        pivot.y += s.y;
        if (flipped)
        {
            // Mirroring the pivot makes a flipped sprite extend left of p. In the example above,
            // the corners then span (8,10) to (10,12).
            pivot.x = -pivot.x;
        }
        if (flipY)
        {
            s.y = -s.y;
        }
        // A fudgeOverride of -1 means "use the global tileFudge". Any other value, including 0,
        // replaces it.
        float fudge = 0f;
        if (gc.system != null)
            fudge = gc.system.tileFudge;
        if (fudgeOverride != -1f)
            fudge = fudgeOverride;
        Vector2 bottomLeft = new Vector2(p.x - s.x, p.y - s.y);
        Vector2 bottomRight = new Vector2(p.x + s.x, p.y - s.y);
        Vector2 topRight = new Vector2(p.x + s.x, p.y + s.y);
        Vector2 topLeft = new Vector2(p.x - s.x, p.y + s.y);
        if (rotation != 0f)
        {
            Quaternion rotationQuaternion = Quaternion.Euler(0f, 0f, rotation);
            bottomLeft = rotationQuaternion * (new Vector2(-s.x, -s.y) + pivot);
            bottomRight = rotationQuaternion * (new Vector2(s.x, -s.y) + pivot);
            topRight = rotationQuaternion * (new Vector2(s.x, s.y) + pivot);
            topLeft = rotationQuaternion * (new Vector2(-s.x, s.y) + pivot);
            bottomLeft += p;
            bottomRight += p;
            topRight += p;
            topLeft += p;
        }
        else if (pivot != Vector2.zero)
        {
            bottomLeft += pivot;
            bottomRight += pivot;
            topRight += pivot;
            topLeft += pivot;
        }
        // Insets the UV rectangle by fudge on every side. For example, position (0.25, 0.5) and
        // scale (0.25, 0.25) with fudge 0.001 span u 0.251 to 0.499.
        uvPosition.x += fudge;
        uvPosition.y += fudge;
        uvScale.x -= fudge * 2f;
        uvScale.y -= fudge * 2f;
        // A horizontal flip swaps the left and right texture coordinates instead of moving
        // vertices.
        float uLeft = flipped ? uvPosition.x + uvScale.x : uvPosition.x;
        float uRight = flipped ? uvPosition.x : uvPosition.x + uvScale.x;
        // V is stored as 1 − y, so uvPosition is measured from the top of the texture.
        uvs.Add(new Vector2(uLeft, 1f - uvPosition.y));
        uvs.Add(new Vector2(uRight, 1f - uvPosition.y));
        uvs.Add(new Vector2(uRight, 1f - (uvPosition.y + uvScale.y)));
        uvs.Add(new Vector2(uLeft, 1f - (uvPosition.y + uvScale.y)));
        verts.Add(new Vector3(bottomLeft.x, bottomLeft.y));
        verts.Add(new Vector3(bottomRight.x, bottomRight.y));
        verts.Add(new Vector3(topRight.x, topRight.y));
        verts.Add(new Vector3(topLeft.x, topLeft.y));
    }
    /// <summary>
    /// Same geometry as DrawSpriteBatch, but sends each vertex straight to GL, so it has to be
    /// called between GL.Begin and GL.End.
    /// </summary>
    public static void DrawSprite(Vector2 p, Vector2 s, Vector2 uvPosition, Vector2 uvScale, bool flipped, Vector2 pivot, float rotation, float fudgeOverride = -1f, bool flipY = false)
    {
        s *= 0.5f;
        pivot.x += s.x;
        pivot.y += s.y;
        if (flipped)
        {
            pivot.x = -pivot.x;
        }
        if (flipY)
        {
            s.y = -s.y;
        }
        float fudge = 0f;
        if (gc.system != null)
            fudge = gc.system.tileFudge;
        if (fudgeOverride != -1f)
            fudge = fudgeOverride;
        Vector2 bottomLeft = new Vector2(p.x - s.x, p.y - s.y);
        Vector2 bottomRight = new Vector2(p.x + s.x, p.y - s.y);
        Vector2 topRight = new Vector2(p.x + s.x, p.y + s.y);
        Vector2 topLeft = new Vector2(p.x - s.x, p.y + s.y);
        if (rotation != 0f)
        {
            Quaternion rotationQuaternion = Quaternion.Euler(0f, 0f, rotation);
            bottomLeft = rotationQuaternion * (new Vector2(-s.x, -s.y) + pivot);
            bottomRight = rotationQuaternion * (new Vector2(s.x, -s.y) + pivot);
            topRight = rotationQuaternion * (new Vector2(s.x, s.y) + pivot);
            topLeft = rotationQuaternion * (new Vector2(-s.x, s.y) + pivot);
            bottomLeft += p;
            bottomRight += p;
            topRight += p;
            topLeft += p;
        }
        else if (pivot != Vector2.zero)
        {
            bottomLeft += pivot;
            bottomRight += pivot;
            topRight += pivot;
            topLeft += pivot;
        }
        uvPosition.x += fudge;
        uvPosition.y += fudge;
        uvScale.x -= fudge * 2f;
        uvScale.y -= fudge * 2f;
        if (!flipped)
        {
            GL.TexCoord2(uvPosition.x, 1f - uvPosition.y);
            GL.Vertex3(bottomLeft.x, bottomLeft.y, 0f);
            GL.TexCoord2(uvPosition.x + uvScale.x, 1f - uvPosition.y);
            GL.Vertex3(bottomRight.x, bottomRight.y, 0f);
            GL.TexCoord2(uvPosition.x + uvScale.x, 1f - (uvPosition.y + uvScale.y));
            GL.Vertex3(topRight.x, topRight.y, 0f);
            GL.TexCoord2(uvPosition.x, 1f - (uvPosition.y + uvScale.y));
            GL.Vertex3(topLeft.x, topLeft.y, 0f);
        }
        else
        {
            GL.TexCoord2(uvPosition.x + uvScale.x, 1f - uvPosition.y);
            GL.Vertex3(bottomLeft.x, bottomLeft.y, 0f);
            GL.TexCoord2(uvPosition.x, 1f - uvPosition.y);
            GL.Vertex3(bottomRight.x, bottomRight.y, 0f);
            GL.TexCoord2(uvPosition.x, 1f - (uvPosition.y + uvScale.y));
            GL.Vertex3(topRight.x, topRight.y, 0f);
            GL.TexCoord2(uvPosition.x + uvScale.x, 1f - (uvPosition.y + uvScale.y));
            GL.Vertex3(topLeft.x, topLeft.y, 0f);
        }
    }
}
