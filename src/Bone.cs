/*
 * Models one link in a parent-to-child chain of 2D bones. Each bone's joint is placed on its
 * parent's effector, and the effector lies length units from the joint along angle rot. A parent
 * must be updated before its child, or the child reads a stale effector.
 */
using UnityEngine;

public class Bone 
{

    public Bone parent;
    public Bone child;
    public Vector2 jointPos;
    public Vector2 effectorPos;
    public float rot;
    public float length;

    public Bone(Vector2 position, float length, float rotation)
    {
        parent = null;
        child = null;
        jointPos = position;
        this.length = length;
        rot = rotation;
    }

     public void UpdateEffectorPosition()
     {
             // rot is in radians, as Mathf.Cos and Mathf.Sin expect. For example, joint (0,0),
             // length 2 and rot π/2 give an effector of (0,2).
             effectorPos.x = jointPos.x + Mathf.Cos(rot) * length;
             effectorPos.y = jointPos.y + Mathf.Sin(rot) * length;

     }

     public void Update()
     {
         if (parent != null)
         {
             jointPos = parent.effectorPos;
         }
         UpdateEffectorPosition();
     }
     public void OnDrawGizmos()
     {
         Gizmos.color = Color.blue;
         Gizmos.DrawWireSphere((Vector3)jointPos, 1f);
     }
}
