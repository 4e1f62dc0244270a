/*
 * A rectangular touch button driven by TouchControllerForGUI. Start registers it and computes a
 * hit rectangle from the mesh bounds, or a 2x2 square without a mesh, scaled by zoneSize and
 * measured with the main camera's x set to 0. A touch inside makes the button active and swaps its
 * material. Moving out or finishing the touch returns it to enabled, and a click or short slide
 * while active runs the click event against ChooseLevelGUI.
 */
using System;
using UnityEngine;

public class TouchReactButton : MonoBehaviour , TouchEventListener {
	public enum eTouchEventType {
		none=0,
		slideMenuToRight,
		slideMenuToLeft,
		launchLevel,
		touchButton,
	}
	
	[Serializable]
	public class TouchEventDescribe{
		public eTouchEventType eventType;
		public string eventValueStr;
	}
	/// <summary>
	/// Hidden also turns off the renderer; disable and hidden both refuse new touches.
	/// </summary>
	public enum eReactButtonState {
		enable,
		active,
		disable,
		hidden
	}
	public int zOrder;
	public Material activeMaterial;
	public Material inactiveMaterial;
	public Vector2 zoneSize=Vector2.zero;
	public eReactButtonState buttonState=eReactButtonState.enable;
	/// <summary>
	/// When set, the rectangle stays in world space and the touch x is shifted by the camera x;
	/// otherwise both are taken relative to the button's own position.
	/// </summary>
	public bool skipParenting;
	
	public TouchEventDescribe clickEvent=new TouchEventDescribe();
	public TouchEventDescribe slideEvent=new TouchEventDescribe();
	
	TouchControllerForGUI touchController;
	Rect buttonRect;
	Vector2 startTouchPos;
	
	// Use this for initialization
	void Start () {
		touchController=TouchControllerForGUI.instance;
		touchController.AppendListener(this);
		Camera cam=Camera.main;
		Vector3 pos=cam.transform.position;
		GUtils.SetTransformX(cam.transform,0);
		float swap;
		Vector3 vMin,vMax;
		MeshFilter meshFilter=GetComponent<MeshFilter>();
		if (meshFilter!=null) {
			vMin=meshFilter.sharedMesh.bounds.min;
			vMax=meshFilter.sharedMesh.bounds.max;
		} else {
			vMin=-Vector3.one;
			vMax=Vector3.one;
		}
		// Bounds are scaled only when a component is positive, so zoneSize (2,0) doubles x and
		// collapses y to zero.
		if ((zoneSize.x>0) || (zoneSize.y>0)) {
			vMin.x*=zoneSize.x;
			vMin.y*=zoneSize.y;
			vMax.x*=zoneSize.x;
			vMax.y*=zoneSize.y;
		}
		vMin=transform.TransformPoint(vMin);
		vMax=transform.TransformPoint(vMax);
		if (skipParenting==false) {
			vMin-=transform.position;
			vMax-=transform.position;
		}
		// The swaps leave vMin with the smallest x and largest y, so the Rect starts bottom-left
		// with positive size; corners (-1,-1) and (1,1) give Rect(-1,-1,2,2).
		if (vMin.x>vMax.x) {
			swap=vMin.x;
			vMin.x=vMax.x;
			vMax.x=swap;
		}
		if (vMin.y<vMax.y) {
			swap=vMin.y;
			vMin.y=vMax.y;
			vMax.y=swap;
		}
		buttonRect=new Rect(vMin.x,vMax.y,vMax.x-vMin.x,vMin.y-vMax.y);
		cam.transform.position=pos;
	}
	
	eReactButtonState GetButtonState() {
		return buttonState;
	}
	
	public void SetButtonState(eReactButtonState state) {
		buttonState=state;
		if (buttonState==eReactButtonState.hidden) {
			if ((renderer!=null) && renderer.enabled) {
				renderer.enabled=false;
			}
		} else {
			if ((renderer!=null) && (renderer.enabled==false)) {
				renderer.enabled=true;
			}
		}
		// Only the active state uses activeMaterial; every other state uses inactiveMaterial, and
		// a null material keeps the current one.
		if (buttonState==eReactButtonState.active) {
			if (activeMaterial!=null) {
				renderer.material=activeMaterial;
			}
		} else {
			if (inactiveMaterial!=null) {
				renderer.material=inactiveMaterial;
			}
		}
	}
	
	void ExecuteClickEvent() {
		switch(clickEvent.eventType) {
			case eTouchEventType.slideMenuToRight:
				// Scroll and level-launch events run only while ChooseLevelGUI is in its stay
				// state; touchButton runs regardless.
				if (ChooseLevelGUI.instance.GetGUIState()==ChooseLevelGUI.eStateGUI.stay) {
					ChooseLevelGUI.instance.LaunchBlockScrolling(0.1f,1.0f,true);
				}
				break;
			case eTouchEventType.slideMenuToLeft:
				if (ChooseLevelGUI.instance.GetGUIState()==ChooseLevelGUI.eStateGUI.stay) {
					ChooseLevelGUI.instance.LaunchBlockScrolling(0.1f,1.0f,false);
				}
				break;
			case eTouchEventType.launchLevel:
				if (ChooseLevelGUI.instance.GetGUIState()==ChooseLevelGUI.eStateGUI.stay) {
					ChooseLevelGUI.instance.LaunchLoading(clickEvent.eventValueStr,2);
				}
				break;
			case eTouchEventType.touchButton:
				ChooseLevelGUI.instance.TouchButton(clickEvent.eventValueStr);
				break;
		}
	}
	
	public bool TouchStart (Vector2 pos) {
		if (gameObject.active==false) {
			return false;
		}
		if ((buttonState==eReactButtonState.disable) || (buttonState==eReactButtonState.hidden)) {
			return false;
		}
		if (skipParenting) {
			pos.x-=Camera.main.transform.position.x;
		}
		Vector2 rpos=pos;
		if (skipParenting==false) {
			rpos-=(Vector2)(transform.position);
		}
		// Tests in the same space as buttonRect, with the edges inclusive.
		if ((rpos.x>=buttonRect.xMin) && (rpos.x<=buttonRect.xMax) && (rpos.y>=buttonRect.yMin) && (rpos.y<=buttonRect.yMax)) {
			// Keeps pos after any camera-x shift but before subtracting the button position, so
			// TouchMoving can rebuild the finger position from the controller's delta.
			startTouchPos=pos;
			SetButtonState(eReactButtonState.active);
			return true;
		}
		return false;
	}
	
	public void TouchFinish(Vector2 posStart , Vector2 posEnd , float deltaTime) {
		if (buttonState==eReactButtonState.active) {
			SetButtonState(eReactButtonState.enable);
		}
	}
	
	public void TouchMoving(Vector2 posDelta , float deltaTime) {
		if (buttonState==eReactButtonState.active) {
			Vector2 fpos=startTouchPos+posDelta;
			Vector2 rpos=fpos;
			if (skipParenting==false) {
				rpos-=(Vector2)(transform.position);
			}
			if ((rpos.x<buttonRect.xMin) || (rpos.x>buttonRect.xMax) || (rpos.y<buttonRect.yMin) || (rpos.y>buttonRect.yMax)) {
				SetButtonState(eReactButtonState.enable);
			}
		}
	}
	
	public int GetZOrder() {
		return zOrder;
	}
	
	public bool TouchSlide(int slideNum , Vector2 deltaPos , float deltaTime) {
		if (buttonState!=eReactButtonState.active) {
			return false;
		}
		// A slide still counts as a press for the first-ranked listener if it stays under 100
		// units horizontally and 200 vertically.
		if ((slideNum==0) && (Mathf.Abs(deltaPos.x)<100) && (Mathf.Abs(deltaPos.y)<200)) {
			if (clickEvent.eventType!=eTouchEventType.none) {
				ExecuteClickEvent();
				return true;
			}
		}
		return false;
	}
	
	public bool TouchClick(int clickNum) {
		if (buttonState!=eReactButtonState.active) {
			return false;
		}
		if (clickEvent.eventType!=eTouchEventType.none) {
			ExecuteClickEvent();
			return true;
		}
		return false;
	}
}
