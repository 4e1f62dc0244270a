/// <summary>
/// Fades in while refCam reports snapIndex with a snap factor strictly between -1 and 1 and fades
/// out otherwise; refColorBlend runs only in the fade state and is disabled and reset whenever
/// SetState is called with any other state.
/// </summary>
public class FaderBySnapFactor : BaseFader {
	public TouchSlidingCamera refCam;
	public int snapIndex;
	public BaseColorBlend refColorBlend;
	
	public override void Update()
	{
		base.Update();
		if (refCam) {
			bool ok = false;
			if (refCam.GetSnapIndex() == snapIndex) {
				float f = refCam.GetSnapFactor();
				if (f < 1 && f > -1) {
					ok = true;
				}
			}
			if (ok && curState != eState.fade) {
				SetState(eState.fadeIn);
			} else if (! ok && curState != eState.wait && curState != eState.none) {
				SetState(eState.fadeOut);
			}
		}
	}

	public override void SetState(eState state)
	{
		if (refColorBlend) {
			if (state == eState.fade) {
				refColorBlend.enabled = true;
			} else {
				refColorBlend.enabled = false;
				refColorBlend.ResetToStart();
			}
		}
		base.SetState(state);
	}
}
