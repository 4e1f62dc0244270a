/*
 * Fades a renderer's alpha through a small state machine. Start puts it in wait, hidden at alpha
 * 0. Entering fadeIn or fadeOut in SetState reloads the countdown curTime, and Update turns the
 * remaining time into alpha until fade or none is reached. Subclasses override Update and SetState
 * to decide when to switch states.
 */
using UnityEngine;

public class BaseFader : MonoBehaviour {
	public enum eState {
		none		= 0,
		wait		= 1,
		fadeIn		= 2,
		fade		= 3,
		fadeOut		= 4,
	}
	
	protected eState curState = eState.none;
	public float fadeInTime = 0.3f;
	public float fadeOutTime = 0.3f;
	public bool correctAspect = true;
	
	protected float curTime = -1;
	
	private void Awake()
	{
		// With correctAspect on a renderer without a TextMesh, the object is moved to x=y=0 and
		// the camera aspect times 768 is passed to GUtils.SetLocalScaleX; an aspect of 1.333 gives
		// about 1024.
		if (correctAspect && renderer != null &&
			GetComponent<TextMesh>() == null) {
			Vector3 tpos = transform.position;
			tpos.x = tpos.y = 0;
			transform.position = tpos;
			GUtils.SetLocalScaleX(transform, Camera.main.aspect * 768f);
		}
	}
	
	private void Start()
	{
		if (renderer != null) {
			SetState(eState.wait);
		}
	}
	
	virtual public void Update()
	{
		switch (curState) {
		case eState.fadeIn:
			curTime -= Time.deltaTime;
			// Alpha rises as curTime counts down: with fadeInTime 0.3 and curTime 0.15, alpha is 1
			// - 0.5 = 0.5.
			if (fadeInTime > 0 && ValidateMaterial()) {
				GUtils.SetRendererAlpha(renderer,
				                        Mathf.Clamp01(1 - curTime / fadeInTime));
			}
			
			if (curTime <= 0) {
				SetState(eState.fade);
			}
			break;
		case eState.fadeOut:
			curTime -= Time.deltaTime;
			if (fadeOutTime > 0 && ValidateMaterial()) {
				GUtils.SetRendererAlpha(renderer,
				                        Mathf.Clamp01(curTime / fadeOutTime));
			}
			if (curTime <= 0) {
				SetState(eState.none);
			}
			break;
		}
	}
	
	private bool ValidateMaterial()
	{
		return renderer != null && renderer.material != null &&
			renderer.material.HasProperty("_Color");
	}
	
	virtual public void SetState(eState state)
	{
		// Re-entering the current state is ignored, so a repeated fadeIn request does not restart
		// the countdown.
		if (curState == state)
			return;
		// Without a renderer only curState changes, and no alpha or visibility is touched.
		if (renderer) {
			switch (state) {
			case eState.wait:
				if (ValidateMaterial())
					GUtils.SetRendererAlpha(renderer, 0);
				renderer.enabled = false;
				break;
			case eState.fadeIn:
				renderer.enabled = true;
				if (ValidateMaterial())
					GUtils.SetRendererAlpha(renderer, 0);
				curTime = fadeInTime;
				break;
			case eState.fade:
				renderer.enabled = true;
				if (ValidateMaterial())
					GUtils.SetRendererAlpha(renderer, 1);
				break;
			case eState.fadeOut:
				renderer.enabled = true;
				if (ValidateMaterial())
					GUtils.SetRendererAlpha(renderer, 1);
				curTime = fadeOutTime;
				break;
			case eState.none:
				renderer.enabled = false;
				break;
			}
		}
		curState = state;
	}
}
