/*
 * Tints one material of a renderer between two colors: Awake picks the material and sets it to
 * minColor, and each write to BlendFactor lerps minColor toward maxColor, so subclasses drive the
 * tint only by setting BlendFactor.
 */
using UnityEngine;

public class BaseColorBlend : MonoBehaviour {
	public float blendFactor = 0;
	public UnityEngine.Renderer refRenderer;
	public int materialIndex;
	public Color minColor = Color.black;
	public Color maxColor = Color.white;
	
	protected Material mat;
	
	virtual public void Awake()
	{
		if(!refRenderer)
			refRenderer = GetComponent<Renderer>();
		// When the index is out of range or no renderer is found, mat stays null and BlendFactor
		// only stores the value.
		if (materialIndex >=0 && refRenderer != null &&
			refRenderer.materials != null && refRenderer.materials.Length > materialIndex) {
			mat = refRenderer.materials[materialIndex];
			mat.color = minColor;
		}
	}
	
	public float BlendFactor
	{
		get { 
				return blendFactor; 
			} 
		set { 
			blendFactor = value; 
			if (mat != null) {
				mat.color = Color.Lerp(minColor, maxColor, blendFactor);
			}
		}
	}
	
	virtual public void ResetToStart()
	{
		BlendFactor = 0;
	}
}
