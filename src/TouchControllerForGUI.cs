/*
 * Tracks the first touch each frame, converts it to world space, and dispatches start, move and
 * end events to registered listeners. At touch start each listener is asked whether it accepts the
 * touch, and accepting ones are kept sorted by descending z order. Moves go to all of them. At the
 * end the touch is classed as a click or a slide and offered in order until one listener handles
 * it; every accepted listener then gets TouchFinish.
 */
using UnityEngine;

public class TouchControllerForGUI : MonoBehaviour {
	public enum eTouchControlEvent {
		startTouch=0,
		endTouch=1,
		moveTouch=2
	}
	
	class ListenerNode {
		public TouchEventListener listener;
		public ListenerNode next;
	}
	
	ListenerNode rootListener;
	/// <summary>
	/// Listeners that accepted the current touch; the fixed capacity is ten per touch.
	/// </summary>
	TouchEventListener[] reactListener=new TouchEventListener[10];
	int nListenerReactionQuantity;
	
	/// <summary>
	/// Every touch point is converted with the camera placed back at this position, so a camera
	/// that scrolls during a drag does not shift the measured delta.
	/// </summary>
	Vector3 startTouchCameraPos;
	Vector2 startTouchPos;
	Vector2 endTouchPos;
	float deltaTouchTime;
	
	Camera refCamera;

static TouchControllerForGUI _singleton=null;
public static TouchControllerForGUI instance {
	get {
		if(_singleton==null) {
			_singleton=FindObjectOfType(typeof(TouchControllerForGUI)) as TouchControllerForGUI;
		}
		return _singleton;
	}
}
	
	void Awake () {
		_singleton=this;
		refCamera=camera;
	}
	
	void Update () {
		if (Input.touchCount>0) {
				switch(Input.GetTouch(0).phase) {
				case TouchPhase.Began:
					startTouchCameraPos=refCamera.transform.position;
					startTouchPos=TouchPosModification(Input.GetTouch(0).position);
					endTouchPos=startTouchPos;
					deltaTouchTime=0.0f;
					ProcessTouchEvent(eTouchControlEvent.startTouch);
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					endTouchPos=TouchPosModification(Input.GetTouch(0).position);
					deltaTouchTime+=Time.deltaTime;
					ProcessTouchEvent(eTouchControlEvent.endTouch);
					break;
				case TouchPhase.Moved:
					endTouchPos=TouchPosModification(Input.GetTouch(0).position);
					deltaTouchTime+=Time.deltaTime;
					ProcessTouchEvent(eTouchControlEvent.moveTouch);
					break;
				case TouchPhase.Stationary:
					deltaTouchTime+=Time.deltaTime;
					break;
				}
		}
	}
	
	Vector2 TouchPosModification(Vector2 srcPos) {
		Vector3 pos=refCamera.transform.position;
		refCamera.transform.position=startTouchCameraPos;
		Vector3 worldPoint=refCamera.ScreenToWorldPoint(new Vector3(srcPos.x,srcPos.y,100));
		refCamera.transform.position=pos;
		return new Vector2(worldPoint.x,worldPoint.y);
	}
	
	void IncludeListenerToTouchReaction(TouchEventListener listener) {
		int z=listener.GetZOrder();
		int i;
		// Insertion sort that stops at the first entry with a lower z order, so higher z comes
		// first and equal z keeps arrival order; for example, with entries 5 and 3, a new 3 goes
		// after both.
		for(i=0;i<nListenerReactionQuantity;++i) {
			if (z>reactListener[i].GetZOrder()) {
				break;
			}
		}
		for(int j=nListenerReactionQuantity-1;j>=i;--j) {
			reactListener[j+1]=reactListener[j];
		}
		reactListener[i]=listener;
		++nListenerReactionQuantity;
	}
	
	void ProcessTouchEvent(eTouchControlEvent touchEvent) {
		switch(touchEvent) {
			case eTouchControlEvent.startTouch:
				{
					ListenerNode iter;
					for(iter=rootListener;iter!=null;iter=iter.next) {
						if (iter.listener.TouchStart(startTouchPos)) {
							IncludeListenerToTouchReaction(iter.listener);
						}
					}
				}
				break;
			case eTouchControlEvent.endTouch:
				{
					Vector2 deltaPos=endTouchPos-startTouchPos;
					// The click tolerance grows with touch duration: 10 units at 0 s, 20 at 0.5 s,
					// and capped at 30 from 1 s on.
					float distClipValue=Mathf.Clamp(10+20*deltaTouchTime,10,30);
					bool bTouch=((deltaPos.x<distClipValue) && (deltaPos.x>-distClipValue) && (deltaPos.y<distClipValue) && (deltaPos.y>-distClipValue));
					bool unhandled=true;
					for(int i=0;i<nListenerReactionQuantity;++i) {
						if (unhandled) {
							if (bTouch) {
								if (reactListener[i].TouchClick(i)) {
									unhandled=false;
								}
							} else {
								if (reactListener[i].TouchSlide(i,deltaPos,deltaTouchTime)) {
									unhandled=false;
								}
							}
						}
						// Sent to every accepted listener, even after one has handled the event.
						reactListener[i].TouchFinish(startTouchPos,endTouchPos,deltaTouchTime);
					}
				}
				// Cleared so that the next touch start rebuilds the accepted list from scratch.
				nListenerReactionQuantity=0;
				break;
			case eTouchControlEvent.moveTouch:
				{
					Vector2 deltaPos=endTouchPos-startTouchPos;
					for(int i=0;i<nListenerReactionQuantity;++i) {
						reactListener[i].TouchMoving(deltaPos,deltaTouchTime);
					}
				}
				break;
		}
	}
	
	/// <summary>
	/// New listeners are pushed to the head, so the most recently added one is asked first at touch
	/// start.
	/// </summary>
	public void AppendListener(TouchEventListener listener) {
		ListenerNode newLN=new ListenerNode();
		newLN.listener=listener;
		newLN.next=rootListener;
		rootListener=newLN;
	}
	
	void ExcludeListener(TouchEventListener listener) {
		ListenerNode prev=null;
		for(ListenerNode iter=rootListener;iter!=null;iter=iter.next) {
			if (iter.listener==listener) {
				if (prev==null) {
					rootListener=iter.next;
				} else {
					prev.next=iter.next;
				}
				iter.next=null;
				break;
			}
			prev=iter;
		}
	}
}
