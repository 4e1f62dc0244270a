/*
 * Scrolls a transform vertically between minY and maxY by drag and snaps it to multiples of
 * snapStepH on release. A touch inside activeRect, relative to this object, captures the drag, and
 * each move sets the offset straight from the delta. On release the offset glides to the nearest
 * snap point at 200 units per second, and VScroll steps one snap at 800 units per second.
 */
using UnityEngine;

public class TouchReactSlider : MonoBehaviour , TouchEventListener {
	
	public int zOrder;
	
	public Rect activeRect;
	
	public float minY;
	public float snapStepH=150;
	public float maxY=600;
	
	public Transform refTransform;
	public Transform refCam;
	
	public GameObject upEnableObject;
	public GameObject downEnableObject;
	
	float curY;
	float curSpeed;
	
	Vector3 startPos=Vector3.zero;
	
	TouchControllerForGUI touchController;
	float startY;
	float finishY;
	
	void Awake () {
		touchController=TouchControllerForGUI.instance;
		touchController.AppendListener(this);
		if (refTransform==null) {
			refTransform=transform;
		}
		startPos=refTransform.localPosition;
		curSpeed=0;
	}
	
	void Start () {
		curY=0;
		UpdatePosition();
	}
	
	void Update () {
		if (curSpeed!=0) {
			curY+=curSpeed*Time.deltaTime;
			if (((curSpeed>0)&&(curY>=finishY))||((curSpeed<0)&&(curY<=finishY))) {
				curY=finishY;
				curSpeed=0;
			}
			UpdatePosition();
		}
	}
	
	void UpdatePosition () {
		refTransform.localPosition=startPos+new Vector3(0,curY,0);
		if (upEnableObject) {
			// The indicators show only when the offset is more than 10 units inside each limit.
			upEnableObject.active=(curY>(minY+10));
		}
		if (downEnableObject) {
			downEnableObject.active=(curY<(maxY-10));
		}
	}
	
	public bool TouchStart (Vector2 pos) {
		if (gameObject.active==false) {
			return false;
		}
		Vector2 relPos=pos-(Vector2)transform.position;
		if ((relPos.x>=activeRect.xMin) && (relPos.x<=activeRect.xMax) && (relPos.y>=activeRect.yMin) && (relPos.y<=activeRect.yMax)) {
			startY=curY;
			return true;
		}
		return false;
	}
	
	public void TouchFinish(Vector2 posStart , Vector2 posEnd , float deltaTime) {
		curSpeed=0;
		if (snapStepH>0) {
			// Rounds to the nearest step: with step 150, curY 230 gives floor(2.03) = 2, a target
			// of 300, capped at maxY.
			int i=Mathf.FloorToInt(curY/snapStepH+0.5f);
			if ((i*snapStepH)<maxY) {
				finishY=i*snapStepH;
			} else {
				finishY=maxY;
			}
			if (finishY==curY) {
				return;
			}
			if (finishY>curY) {
				curSpeed=200;
			} else {
				curSpeed=-200;
			}
		}
	}
	
	public void TouchMoving(Vector2 posDelta , float deltaTime) {
		curY=startY+posDelta.y;
		if (curY<minY) {
			curY=minY;
		}
		if (curY>maxY) {
			curY=maxY;
		}
		UpdatePosition();
	}
	
	public int GetZOrder() {
		return zOrder;
	}
	
	public bool TouchSlide(int slideNum , Vector2 deltaPos , float deltaTime) {
		// Always claims the release, so lower-ranked listeners get no click or slide once this
		// slider has accepted the touch.
		return true;
	}
	
	public bool TouchClick(int clickNum) {
		return true;
	}

	public void VScroll(bool isUp) {
		if ((isUp==false) && (curY<(maxY-10))) {
			// With step 150 and curY 295, floor(305/150) = 2 gives 450; the added 10 keeps a
			// position just below a snap point from stepping only to that point.
			finishY=(Mathf.FloorToInt((curY+10)/snapStepH)+1)*snapStepH;
		} else
		if ((isUp==true) && (curY>(minY+10))) {
			finishY=(Mathf.FloorToInt((curY+10)/snapStepH)-1)*snapStepH;
		}
		if (finishY<minY) {
			finishY=minY;
		}
		if (finishY>maxY) {
			finishY=maxY;
		}
		if (finishY>curY) {
			curSpeed=800;
		} else 
		if (finishY<curY) {
			curSpeed=-800;
		}
	}
}
