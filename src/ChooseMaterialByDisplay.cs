/*
 * Picks one of four texture assets and a camera orthographic size from the reported display type
 * in Awake. It then applies the decoded texture, with bilinear filtering, to this object's
 * renderer material.
 */
using UnityEngine;

public class ChooseMaterialByDisplay : MonoBehaviour {
	public Camera refCamera;
	public TextAsset[] textures=new TextAsset[4];
	
	void Awake () {
		Renderer r=GetComponent<Renderer>();
		Texture2D t=new Texture2D(4,4,TextureFormat.RGB24,false);
		// A display type not listed here loads no image and leaves the camera size unchanged, but
		// the texture is still assigned below.
		switch(PluginUtils.GetDisplayType()) {
			case PluginUtils.DisplayType.iPhoneIpodTouch4:
				t.LoadImage(textures[0].bytes);
				refCamera.orthographicSize=320;
				break;
			case PluginUtils.DisplayType.iPhoneIpodTouch5:
				t.LoadImage(textures[1].bytes);
				refCamera.orthographicSize=320;
				break;
			case PluginUtils.DisplayType.iPadSmall:
				t.LoadImage(textures[2].bytes);
				refCamera.orthographicSize=384;
				break;
			case PluginUtils.DisplayType.iPadBig:
				t.LoadImage(textures[3].bytes);
				refCamera.orthographicSize=384;
				break;
			case PluginUtils.DisplayType.AndroidSmall:
				t.LoadImage(textures[0].bytes);
				refCamera.orthographicSize=320;
				break;
			case PluginUtils.DisplayType.AndroidBig:
				t.LoadImage(textures[1].bytes);
				refCamera.orthographicSize=320;
				break;
		}
		t.filterMode=FilterMode.Bilinear;
		r.material.mainTexture=t;
	}
}
