/*
 * A component whose only method, Awake, is empty, so it adds no behaviour.
 */
using UnityEngine;

public class MenuCameraController : MonoBehaviour {
	void Awake () {
	}
}
