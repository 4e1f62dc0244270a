/*
 * Runs the fader on timers alone: after waitTimeOut it fades in, holds full alpha for
 * fadeTimeLength, then fades out.
 */
using UnityEngine;

public class FaderByTime : BaseFader {
	public float waitTimeOut = 0;
	public float fadeTimeLength = 2;
	
	public override void Update()
	{
		// The state is read before base.Update, so the frame that ends fadeIn does not also count
		// down the freshly loaded fade timer.
		eState prevState = curState;
		base.Update();
		switch(prevState) {
		case eState.wait:
			curTime -= Time.deltaTime;
			if (curTime <= 0) {
				SetState(eState.fadeIn);
			}
			break;
		case eState.fade:
            curTime -= Time.deltaTime;
			if (curTime <= 0) {
				SetState(eState.fadeOut);
			}
			break;
		}
	}

	public override void SetState(eState state)
	{
		if (curState == state)
			return;
		base.SetState(state);
		switch (state) {
		case eState.wait:
			curTime = waitTimeOut;
			break;
		case eState.fade:
			curTime = fadeTimeLength;
			break;
		}
	}
}
