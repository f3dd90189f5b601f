/*
 * Each frame, aims two jointed arms, anchored at (-5, 0) and (5, 0), at the mouse's world position
 * as given by this object's Camera. The arms are drawn as gizmos once Start has created them.
 */
using UnityEngine;

public class jointedArmTest : MonoBehaviour
{
    private JointedArm armLeft;
    private JointedArm armRight;    
    void Start()
    {
        armLeft = new JointedArm(5.0f, 5.0f, true);
        armRight = new JointedArm(5.0f, 5.0f, false);        
    }

    void Update()
    {
        Vector2 target = GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);

        armLeft.Calculate(new Vector2(-5.0f, 0.0f), target);
        armRight.Calculate(new Vector2(5.0f, 0.0f), target);
    }    

    void OnDrawGizmos()
    {
        if (armLeft != null)
            armLeft.OnDrawGizmos();
        if (armRight != null)
            armRight.OnDrawGizmos();
    }
}
