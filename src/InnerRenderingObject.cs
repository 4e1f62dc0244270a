/*
 * Base component with an empty virtual DoRender for subclasses.
 */
using UnityEngine;

public class InnerRenderingObject : MonoBehaviour {
	public virtual void DoRender() {}
}
