/*
 * Cycles each listed material through its texture array at a shared fixed interval, giving
 * frame-by-frame texture animation. Awake takes each renderer's own material instance and resets
 * the indices. Update gathers time and, once per elapsed interval, asks every entry to advance one
 * texture, wrapping to the first. Entries set to inCamera skip the step while their renderer lies
 * outside the camera bounds and resume from the same index.
 */
using UnityEngine;

public class MaterialTextureSwitcher : MonoBehaviour
{
	#region Const Definition
	#endregion (Const Definition)
	
	#region Enum Definition
	#endregion (Enum Definition)
	
	#region Structure and Class Definition
	[System.Serializable]
    public class MaterialTextureSwitchDescribe
	{
		public enum eMaterialSwitchWorkType
		{
			always = 0,				//always change texture
			inCamera = 1,			//only animate texture when gameobject is in visible by camera
		}
		public eMaterialSwitchWorkType workType = eMaterialSwitchWorkType.always;
		
		public Renderer meshRender;
		public Material material;
		public Texture2D[] textures;
		[System.NonSerialized]
		public int curIndex = 0;
		
		public float leftVisibleBound = 800.0f;			//left bound of visible distance to camera, that is checked in work type inCamera
		public float rightVisibleBound = 100.0f;		//right bound of visible distance to camera, that is checked in work type inCamera
		
		public void SwitchToNextTexture()
		{
			if(workType == eMaterialSwitchWorkType.inCamera && meshRender != null)
			{
				float xPos = meshRender.transform.position.x;
				// Skips when the object is more than rightVisibleBound left of the camera's left
				// edge, or more than leftVisibleBound right of its right edge. At x 2000 with
				// rightVisibleBound 100 and a left edge of 2200, 2100 < 2200, so there is no
				// switch.
				if(xPos + rightVisibleBound < ScrollingCamera.leftCameraBound)
				{
					return;
				}
				if(xPos - leftVisibleBound > ScrollingCamera.rightCameraBound)
				{
					return;
				}
			}
			
			curIndex++;
			if(curIndex >= textures.Length)
			{
				curIndex = 0;
			}
			material.mainTexture = textures[curIndex];
		}
	}
	#endregion (Structure and Class Definition)
	
	#region Variables in Inspector
	public float switchInterval = 0.1f;
	
	public MaterialTextureSwitchDescribe[] switcherList;
	#endregion (Variables in Inspector)
	
	#region Public Variables
	#endregion (Public Variables)
	
	#region Protected Variables
	#endregion (Protected Variables)
	
	#region Private Variables
	private float switchTime = 0.0f;
	#endregion (Private Variables)
	
	void Awake()
	{
		foreach(MaterialTextureSwitchDescribe switcher in switcherList)
		{
			switcher.curIndex = 0;
			if(switcher.meshRender != null)
			{
				switcher.material = switcher.meshRender.material;
			}
		}
		switchTime = 0.0f;
	}
	
	void Update()
	{
		switchTime += Time.deltaTime;
		bool switchTexture = false;
		if(switchTime >= switchInterval)
		{
			switchTexture = true;
			// At most one step happens per frame: a 0.25 s frame with a 0.1 s interval switches
			// once and leaves 0.15. That still covers an interval, so the backlog is dropped to 0.
			switchTime -= switchInterval;
			if(switchTime >= switchInterval)
			{
				switchTime = 0.0f;
			}
		}
		
		if(switchTexture)
		{
			foreach(MaterialTextureSwitchDescribe switcher in switcherList)
			{
				switcher.SwitchToNextTexture();
			}
		}
	}
}
