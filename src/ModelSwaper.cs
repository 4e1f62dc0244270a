/*
 * Keeps a list of character skins and activates only the one at currentIndex. Switching by index,
 * by id or in a cycle deactivates the old skin, activates the new one and shakes the camera. It
 * then pushes the new skin's player state, vertical offset and capsule shape to LevelAttributes
 * and the player controller. It also exposes skin Animation components, which PlayerAnimation
 * enumerates with start, get and next calls.
 */
using UnityEngine;
using System;

public class ModelSwaper : MonoBehaviour
{
	/// <summary>
	/// Per-skin settings; colliderTiedBone is not serialized and is resolved from
	/// colliderTiedBoneName in Awake.
	/// </summary>
	[Serializable]
	public class ModelDescribe
	{
		public string id;
		public GameObject skinObj;
		public string colliderTiedBoneName=string.Empty;
		[NonSerialized]
		public Transform colliderTiedBone;	// runtime-used - really ptr to transform
		public EPlayerState playerState;	///< dictate player behaviour - regular, floating, ghost...
		public float offsetY;				///< vertical offset of root transform
		public float colliderRadius;		///< radius of character capsule
		public float colliderHeight;		///< height of character capsule
		public Vector3 colliderCenter;		///< center of character capsule
	};
	
	public ModelDescribe[] models;
	/// <summary>
	/// Must index an entry of models when Awake runs, because ChangeAttributes reads
	/// models[currentIndex] without a range check.
	/// </summary>
	public int currentIndex = 0;
	
	public PlayerController playerController;
	public CameraShake cameraShaker;				///< for effect

	void Awake ()
	{
		// init player controller
		if (!playerController) {
			Debug.LogError("Model Swaper: Error - Not assigned property 'Player Controller'");
			// Logs the error and still falls back to a scene-wide search for the controller.
			playerController=FindObjectOfType(typeof(PlayerController)) as PlayerController;
		}
		// all model is disabled, except first
		for(int i=0;i<models.Length;i++) {
			if (models[i].skinObj) {
				models[i].skinObj.SetActiveRecursively(i==currentIndex);
				// An empty bone name leaves colliderTiedBone null, and that null is passed as is
				// to ChangeCapsule.
				if (models[i].colliderTiedBoneName!=string.Empty) {
					models[i].colliderTiedBone=Utilites.FindBoneInTransform(models[i].skinObj.transform,models[i].colliderTiedBoneName);
					if (!models[i].colliderTiedBone) {
						Debug.LogError("Model Swaper: Error! Cant find bone name "+models[i].colliderTiedBoneName);
					}
				}
 			}
		}
		// init attributes
		ChangeAttributes();
	}
	
	#region animation access helpers interface
	public Animation AnimationGetCurrent()
	{
		// The unsigned casts fold the negative check into the upper bound, since -1 becomes a huge
		// value and fails the comparison.
		if ( ((uint)currentIndex < (uint)models.Length) && models[currentIndex].skinObj)
			return models[currentIndex].skinObj.animation;
		return null;
	}
	
	public Animation AnimationGetByModel( string id )
	{
		foreach( ModelDescribe md in models ) {
			if ( md.id == id ) {
				if ( md.skinObj )
					return md.skinObj.animation;
				else
					break;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Enumeration cursor, where -1 means not started or past the end; AnimationNextEnum resets it
	/// to -1 after the last skin, which ends the loop because AnimationGetEnum then returns null.
	/// </summary>
	int animationEnumerateIndex = -1;
	
	public void AnimationStartEnum()
	{
		animationEnumerateIndex = 0;
	}
	
	public void AnimationNextEnum()
	{
		if ( ++animationEnumerateIndex >= models.Length )
			animationEnumerateIndex = -1;
	}
	
	public Animation AnimationGetEnum()
	{
		if ( animationEnumerateIndex < 0 )
			return null;
		return models[animationEnumerateIndex].skinObj.animation;
	}
	#endregion
	
	public void DoSwitch(int idx)
	{
		// Asking for the skin already shown returns at once, so no shake and no attribute update
		// happen.
		if (currentIndex==idx) return;
		if (idx>=models.Length) return;

		if (currentIndex>=0) {
			models[currentIndex].skinObj.SetActiveRecursively(false);
			models[currentIndex].skinObj.animation.enabled=false;
		}
		
		models[idx].skinObj.SetActiveRecursively(true);
		models[idx].skinObj.animation.enabled=true;
		
		currentIndex=idx;
		cameraShaker.LaunchShake(ECameraShakeType.changeSkin,1.0f);
		
		// Runs after currentIndex is updated so it reads the new skin's settings.
		ChangeAttributes();
	}
	
	public void ChangeAttributes()
	{
		// The index is cast straight to EPlayerSkin, so the order of models must match that enum's
		// values.
		if (LevelAttributes.instance.PlayerSkin!=(EPlayerSkin)currentIndex) {
			LevelAttributes.instance.PlayerSkin=(EPlayerSkin)currentIndex;
		}
		
		// The eagle keeps the current height instead of a configured offset.
		if (currentIndex==(int)EPlayerSkin.Eagle) {
			LevelAttributes.instance.SetVerticalOffset(transform.position.y);
		} else {
			LevelAttributes.instance.SetVerticalOffset(models[currentIndex].offsetY);
		}
		
		playerController.SetPlayerState(models[currentIndex].playerState);
		playerController.ChangeCapsule(
				models[currentIndex].colliderRadius,
				models[currentIndex].colliderHeight,
				models[currentIndex].colliderCenter,
				models[currentIndex].colliderTiedBone);
	}

	public void DoSwitch(string id)
	{
		for(int i=0;i<models.Length;i++) {
			if (models[i].id==id) {
				DoSwitch(i);
				break;
			}
		}
	}
	
	/// <summary>
	/// Wraps after the last skin; with three skins, index 2 goes to 0.
	/// </summary>
	public void CircleSwitch()
	{
		if (models.Length==0) return;
		int idx=currentIndex+1;
		if (idx>=models.Length) idx=0;
		DoSwitch(idx);
	}
}
