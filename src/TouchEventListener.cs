using UnityEngine;

/// <summary>
/// Receives the first touch from TouchControllerForGUI; listeners with a higher z-order react
/// first.
/// </summary>
public interface TouchEventListener
{
	int GetZOrder();
	bool TouchStart(Vector2 pos);
	void TouchFinish(Vector2 posStart, Vector2 posEnd, float deltaTime);
	void TouchMoving(Vector2 posDelta, float deltaTime);
	bool TouchSlide(int slideNum, Vector2 deltaPos, float deltaTime);
	bool TouchClick(int clickNum);
}
