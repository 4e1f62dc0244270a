/*
 * Base for GUI screens: subclasses override the show and GUI hooks, and Enabled reports false
 * while a disable timeout runs.
 */
using UnityEngine;

public class GuiScreen : MonoBehaviour {
	protected Camera refCamera;
	protected bool isEnabled = true;
	float disableTimeout = -1.0f;
	
	public virtual void UpdateInGUI() {
	}
	
	public virtual void StartShow(Camera refCam) {
		refCamera = refCam;
	}
	
	public virtual void StopShow() {
	}
	
	public void Enabled(bool val) {
		isEnabled = val;
	}
		
	public bool Enabled() {
		// After SetDisableTimeout(2) at level time 5, this returns false until 7; after that
		// isEnabled decides.
		if (disableTimeout >= 0 && Time.timeSinceLevelLoad < disableTimeout) {
			return false;
		}
		return isEnabled;
	}
	
	public void SetDisableTimeout(float val) {
		disableTimeout = Time.timeSinceLevelLoad + val;
	}
}
