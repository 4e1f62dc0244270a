/*
 * Spawns a copy of effectInstance at this object's pose, keeps it on transformForPosition, and
 * destroys it after effectLifeTime. Every EffectControl is kept in a static linked list, pushed at
 * the head in Awake and unlinked in OnDestroy, so DrawEffectsList can render the SpriteObjects of
 * each running effect in one pass.
 */
using UnityEngine;

public class EffectControl : MonoBehaviour {
	public GameObject effectInstance;
	public Transform parentTransform;
	public Transform transformForPosition;
	public float effectLifeTime = 1.0f;
	
	private GameObject effectExample;
	private SpriteObject [] effectSprites;
	
	private float timeLeft = -1;
	
	/// <summary>
	/// Node of the static registry list shared by all EffectControl components.
	/// </summary>
	private class EffectControlInstance
	{
		public EffectControl ptr;
		public EffectControlInstance next;
	}
	private static EffectControlInstance rootInstance = null;

	void Awake()
	{
		rootInstance = new EffectControlInstance() { ptr = this, next = rootInstance };
		timeLeft = -1;
	}

	/// <summary>
	/// The previous node is tracked so the match can be unlinked, and the head is moved when the
	/// match is first.
	/// </summary>
	void OnDestroy()
	{
		EffectControlInstance pLast = null;
		for (EffectControlInstance p = rootInstance; p != null; p = p.next) {
			if (p.ptr == this) {
				if (pLast != null) {
					pLast.next = p.next;
				} else {
					rootInstance = p.next;
				}
				break;
			}
			pLast = p;
		}
	}

	void Update()
	{
		// A timeLeft of -1 marks that no effect is running.
		if (timeLeft >= 0) {
			if (effectExample && transformForPosition) {
				effectExample.transform.position = transformForPosition.position;
			}
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0) {
				timeLeft = -1;
				if (effectExample) {
					Destroy(effectExample);
				}
			}
		}
	}
	
	public void StartEffect()
	{
		// Only one copy lives at a time; starting again destroys the previous one.
		if (effectExample) {
			Destroy(effectExample);
		}
		effectExample = (GameObject) Instantiate(effectInstance,
		                                         transform.position,
		                                         transform.rotation);
		effectExample.transform.parent = parentTransform;
		timeLeft = effectLifeTime;
		
		Component [] cs = effectExample.GetComponentsInChildren<SpriteObject>();
		if (cs != null) {
			effectSprites = new SpriteObject [cs.Length];
			for (int i=0; i<effectSprites.Length; i++) {
				effectSprites[i] = cs[i] as SpriteObject;
			}
		} else {
			effectSprites = null;
		}
	}

	public static void DrawEffectsList()
	{
		for (EffectControlInstance p = rootInstance; p != null; p = p.next) {
			p.ptr.DrawEffect();
		}
	}

	void DrawEffect()
	{
		// effectSprites is kept after the copy expires, so timeLeft is what stops drawing.
		if (timeLeft >= 0 && effectSprites != null) {
			for (int i=0; i<effectSprites.Length; i++) {
				effectSprites[i].UpdateAfterCamera();
				effectSprites[i].RenderByOrder();
			}
		}
	}
}
