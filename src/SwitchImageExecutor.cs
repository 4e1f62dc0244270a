/*
 * When the executor starts, cross-fades a renderer to the next texture in a cyclic list. It swaps
 * in a temporary blend material and raises _Blend from 0 to 1 over switchTimeout seconds in
 * Update. It then restores the original material with the new texture.
 */
using UnityEngine;

public class SwitchImageExecutor : EventExecutor {
    public float switchTimeout = 0.5f;
    public Texture2D[] textures;
    public Renderer refRenderer;
    public Shader shaderForSwitcher;

    private float processingTime = -1;
    private int curIndex = 0;
    private float switchTimeMul;
    private Material storedMaterial;

    void Awake() {
        // Timeouts of 0.001 s or less leave the multiplier at 0, so the blend stays at 0 until the
        // switch completes.
        if (switchTimeout>0.001f) {
            switchTimeMul = 1.0f / switchTimeout;
        }
        if (refRenderer==null) {
            refRenderer = renderer;
        }
    }
    public override void StartExecutor() {
        // Repeated starts are ignored while a switch runs, so storedMaterial keeps the original
        // material.
        if (processingTime >= 0) return;
        if (refRenderer != null) {
            storedMaterial = refRenderer.material;
            processingTime = switchTimeout;
            Material copyMat = new Material(shaderForSwitcher);
            copyMat.SetTexture("_MainTex", storedMaterial.mainTexture);
            ++curIndex;
            // The index wraps around: with 3 textures, successive starts show 1, 2, 0, 1.
            if (curIndex>=textures.Length) curIndex = 0;
            copyMat.SetTexture("_BlendTex", textures[curIndex]);
            copyMat.SetFloat("_Blend", 0.0f);
            refRenderer.material = copyMat;
        }
        base.StartExecutor();
    }
    void Update() {
        if (processingTime>=0) {
            processingTime -= Time.deltaTime;
            if (processingTime<=0) {
                processingTime = -1;
                storedMaterial.mainTexture = textures[curIndex];
                refRenderer.material = storedMaterial;
                storedMaterial = null;
            } else {
                // With switchTimeout 0.5 and 0.125 s left, the blend is 0.75.
                float curBlend = Mathf.Clamp01(1-(processingTime * switchTimeMul));
                refRenderer.material.SetFloat("_Blend", curBlend);
            }
        }
    }
}
