/*
 * Tints one material by the speed of PlayerController.instance, mapping minSpeed..maxSpeed onto
 * minColor..maxColor, and hides the renderer while the resulting alpha is below 0.1.
 */
using UnityEngine;

public class MaterialBlendByPlayerSpeed : MonoBehaviour {
	public UnityEngine.Renderer refRenderer;
	public int materialIndex;
	public Color minColor = Color.black;
	public Color maxColor = Color.white;
	public float maxSpeed = 1000;
	public float minSpeed = 300;
	
	private Material mat;
	private float speedMul = 1;
	
	// Use this for initialization
	void Awake() {
		// With defaults 300 and 1000 the factor is 1/700, so a speed of 650 blends halfway.
		speedMul = 1.0f / (maxSpeed - minSpeed);
		if (refRenderer == null)
			refRenderer = renderer;
		mat = refRenderer.materials[materialIndex];
        mat.color = minColor;
	}

	void Update()
	{
		float v = PlayerController.instance.GetSpeed();
		v -= minSpeed;
		if (v <= 0) {
			mat.color = minColor;
		} else {
			mat.color = Color.Lerp(minColor, maxColor,
			                       Mathf.Clamp01(v*speedMul));
		}
		// Visibility follows the blended alpha each frame.
		if (mat.color.a < 0.1f)
			refRenderer.enabled = false;
		else
			refRenderer.enabled = true;
	}
}
