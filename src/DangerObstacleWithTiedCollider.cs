/*
 * Obstacle whose box collider follows a bone: the collider's starting center is saved on awake and
 * re-placed through the bone every update.
 */
using UnityEngine;

public class DangerObstacleWithTiedCollider: DangerObstacle
{
    public Transform colliderTiedBone;

    private BoxCollider boxCollider;
    private Vector3 baseCenterPos;
    
    public override void DangerAwake()
    {
        boxCollider = collider as BoxCollider;
        if (boxCollider != null)
        {
            baseCenterPos = boxCollider.center;
        }
    }

    public override void DangerUpdate()
    {
        if (boxCollider != null)
        {
            // baseCenterPos is treated as local to the bone: TransformPoint takes it to world
            // space, and InverseTransformPoint brings it back into this object's local space.
            boxCollider.center = transform.InverseTransformPoint(colliderTiedBone.TransformPoint(baseCenterPos));
        }
        
        base.DangerUpdate();
    }
}
