/*
 * Base for objects switched on and off by distance. ObjectAwake records startPosition, and
 * ObjectEnable and ObjectDisable toggle the whole hierarchy, with disabling also clearing the next
 * link. Both fields are NonSerialized, so they are set only at runtime.
 */
using UnityEngine;

public class ObjectEnabledByDistance : MonoBehaviour {
    public float enabledDistance = 100.0f;
    
    [System.NonSerialized]
    public Vector3 startPosition;
    [System.NonSerialized]
    public ObjectEnabledByDistance next;
        
    public virtual void ObjectAwake() {
        startPosition = transform.position;
    }
    
    public virtual void ObjectEnable() {
        gameObject.SetActiveRecursively(true);
    }
    
    public virtual void ObjectDisable() {
        gameObject.SetActiveRecursively(false);
        next = null;
    }
}
