/*
 * Draws a progress circle over a HUD button whose placement comes from the HUD's button
 * parameters, and shows a counter on it. SetCounter updates the text, swaps enable or disable
 * materials and plays an effect with sound when the count rises. Update watches the button's
 * state, which decides whether the text shows and whether DoRender draws.
 */
using UnityEngine;

public class ProgressOnButton : ProgressCircle
{
	public GuiGameHud.eButtonID buttonId;
	
	private GuiGameHud.ButtonParams refButtonParams;
	private int progressCounter;
	private TextMesh textMesh;
	private GuiGameHud.eButtonState oldButtonState = GuiGameHud.eButtonState.inactive;
	public Material enableProgressMaterial;
	public Material disableProgressMaterial;
	public Material enableBackMaterial;
	public Material disableBackMaterial;
	public Material enableForeMaterial;
	public Material disableForeMaterial;
	public Animation effectAnimation;
	public AudioClip effectSound;
	
	private bool isDisableText;
	private bool isStartup = true;
		
	/// <summary>
	/// progressCounter is forced to -1 so SetCounter sees a change and reapplies text and materials
	/// for the stored value, while isStartup stops that call from playing the effect.
	/// </summary>
	public override void Start ()
	{
		textMesh = GetComponent<TextMesh>();
		int progressCounterValue = progressCounter;
		progressCounter = -1;
		isStartup = true;
		SetCounter(progressCounterValue);
		base.Start();
	}
	
	/// <summary>
	/// If the HUD has no parameters for buttonId, the component disables itself and keeps its old
	/// transform.
	/// </summary>
	protected override void RecalculateTransform ()
	{
		refButtonParams = GuiGameHud.instance.GetButtonParams(buttonId);
		if (refButtonParams == null) 
		{
			enabled = false;
			return;
		}
		progressTransform = refButtonParams.transformMatrix;
	}
	
	/// <summary>
	/// Text shows only while the button is inactive, and the renderer is toggled only when that
	/// visibility changes.
	/// </summary>
	void ChangeHostButtonState (GuiGameHud.eButtonState state)
	{
		bool isDisable = (state != GuiGameHud.eButtonState.inactive);
		oldButtonState = state;
		if (textMesh && isDisableText != isDisable)
		{
			isDisableText = isDisable;
			textMesh.renderer.enabled = !isDisableText;
		}
	}
	
	void Update ()
	{
		isStartup = false;
		if (refButtonParams != null && oldButtonState != refButtonParams.State()) 
		{
			ChangeHostButtonState(refButtonParams.State());
		}
	}
	
	public override void DoRender ()
	{
		if (refButtonParams.State() == GuiGameHud.eButtonState.activated)
			return;
		if (refButtonParams.State() == GuiGameHud.eButtonState.inactive)
			return;
		base.DoRender ();
	}
	
	void PlayCounterEffect ()
	{
		if (effectAnimation)
		{
			effectAnimation.transform.position = progressTransform.GetColumn(3);
			effectAnimation.Play();
		}
		if (effectSound)
		{
			SoundEnvironment.Launch3DSoundOnce(effectSound, Camera.main.transform.position + Vector3.right * 300.0f);
		}
	}
	
	public void SetCounter (int val)
	{
		if (progressCounter != val)
		{
			// The effect plays only on an increase from a non-negative value after the first
			// Update: 2 to 3 plays it, but the -1 to 3 call from Start does not.
			if (!isStartup && val > progressCounter && progressCounter >= 0)
			{
				if (refButtonParams != null && refButtonParams.State() != GuiGameHud.eButtonState.inactive)
				{
					PlayCounterEffect();
				}
			}
			progressCounter = val;
			if (textMesh) 
			{
				// Values above 9 show as 9+, so 12 displays 9+.
				textMesh.text = (val > 9) ? "9+" : (string.Empty + val); 
			}
			// A count of zero or less takes the disable materials, and a null slot keeps the
			// current material.
			if (progressCounter > 0)
			{
				if (enableProgressMaterial != null)
				{
					progressMaterial = enableProgressMaterial;
				}
				if (enableBackMaterial != null)
				{
					backMaterial = enableBackMaterial;
				}
				if (enableForeMaterial != null)
				{
					foreMaterial = enableForeMaterial;
				}
			}
			else
			{
				if (disableProgressMaterial != null)
				{
					progressMaterial = disableProgressMaterial;
				}
				if (disableBackMaterial != null)
				{
					backMaterial = disableBackMaterial;
				}
				if (disableForeMaterial != null)
				{
					foreMaterial = disableForeMaterial;
				}
			}
		}
	}
	
	public void SetDisable (bool isDisable)
	{
		// Rewinding and sampling puts a playing effect back at its first frame before the object
		// tree is deactivated.
		if (isDisable && effectAnimation && effectAnimation.isPlaying)
		{
			effectAnimation.Rewind();
			effectAnimation.Sample();
		}
		gameObject.SetActiveRecursively(!isDisable);
	}
}
