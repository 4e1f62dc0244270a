/*
 * Owns Time.timeScale: every scale it sets is multiplied by globalTimeScale and ignored while
 * paused. A slow-mo counts down over fade-in, fixed and fade-out time, and Update blends the scale
 * from 1 to slowmoScale, holds it, then blends back before StopSlowMo(true) restores 1. Pausing
 * writes 0 directly and freezes that countdown. The static slow-mo calls need Awake to have set
 * the singleton.
 */
using UnityEngine;

[System.Serializable]
public class SlowMoParameters
{
	public float scale = 1.0f;
	public float timeFadeIn = 0.2f;
	public float timeFixed = 0.6f;
	public float timeFadeOut = 0.2f;
}

/// <summary>
/// Класс для управления временем, в результате следует использовать только его,
/// а не Time.timeScale.
/// Для включения хитрого режима, требуется указать, как нужно себя вести при
/// и после его окончании.
/// </summary>
public class TimeController : MonoBehaviour
{
	public enum eTimeMode{
		normal = 0,
		slowmo
	}

	private eTimeMode currentMode;

	private float slowmoTimeLeft = -1f;
	private float slowmoScale = 1f;
	private float timeFadeInMul = 5f;
	private float timeFixed = 0.6f;
	private float timeFadeOut = 0.2f;
	private float timeFadeOutMul = 5f;

	private eSlowMoMode curSlowMoMode;

	public float globalTimeScale = 1f;

	private float prevRealTime = 0f;
	/// <summary>
	/// Unscaled seconds between the last two Updates, kept current even while paused.
	/// </summary>
	public float RealDelta {get{return realDeltaTime;}}
	private float realDeltaTime = 0f;

	static private TimeController _singleton;
	public static TimeController instance {get{return _singleton;}}

	/// <summary>
	/// In normal mode a new global scale applies at once; in slow-mo it takes effect on the next
	/// Update, and with no controller the getter reads 1.
	/// </summary>
	public static float commonScale{
		get{return _singleton==null ? 1.0f : _singleton.globalTimeScale;}
		set{
			if(_singleton != null){
				_singleton.globalTimeScale = value;
				if(_singleton.currentMode == eTimeMode.normal){
					_singleton.SetTimeScale(1.0f);
				}
			}
		}
	}

	//=============================================================
	// Time controll interface
	//=============================================================
	public static void StartPause(bool isPause)
	{
		isTimePaused = isPause;
		
		// Pausing bypasses SetTimeScale; unpausing restores 1 times the global scale, and a
		// running slow-mo recomputes on its next Update.
		if(isPause){
			Time.timeScale = 0f;
		}else{
			if(_singleton == null){
				Time.timeScale = 1f;
			}else{
				_singleton.SetTimeScale(1f);
			}
		}
	}

	public static void StartSlowMo(string id)
	{
		foreach(SlowMoEntity en in _singleton.slowmoList){
			if(en.id == id){
				StartSlowMo(en.slowmoScale, en.timeFadeIn, en.timeFixed, en.timeFadeOut, eSlowMoMode.normal);
				return;
			}
		}

		Debug.LogError("Error! Cant start SlowMo (id="+id+") effect because his not founded in list");
		return;
	}

	public static void StartSlowMo(float scale, float fadeIn, float fixedTime, float fadeOut, eSlowMoMode slowMoMode = eSlowMoMode.normal)
	{
		_singleton.slowmoScale = scale;
		// A zero fade length gets multiplier 1 to avoid dividing by zero; that phase is then never
		// reached in Update.
		_singleton.timeFadeInMul = fadeIn > 0f ? (1f/fadeIn) : 1f;
		_singleton.timeFixed = fixedTime;
		_singleton.timeFadeOut = fadeOut;
		_singleton.timeFadeOutMul = fadeOut > 0f ? (1f/fadeOut) : 1f;
		_singleton.slowmoTimeLeft = fadeIn + fixedTime + fadeOut;
		_singleton.curSlowMoMode = slowMoMode;
		
		_singleton.currentMode = eTimeMode.slowmo;
	}

	public static void StopSlowMo(bool forced)
	{
		// A nonBreakable slow-mo ends only when forced, as Update does when it runs out.
		if(_singleton.curSlowMoMode != eSlowMoMode.nonBreakable || (forced)){
			_singleton.currentMode = eTimeMode.normal;
			_singleton.SetTimeScale(1.0f);
		}
	}

	public static void ResetToInit()
	{
		isTimePaused = false;
		if(_singleton != null){
			_singleton.currentMode = eTimeMode.normal;
			_singleton.SetTimeScale(1.0f);
		}
	}

	private static bool isTimePaused = false;

	//=============================================================
	// Private interface
	//=============================================================
	private void SetTimeScale(float scale)
	{
		if(isTimePaused){
			return;
		}
		Time.timeScale = scale * globalTimeScale;
	}

	//=============================================================
	// Behaviour
	//=============================================================
	private void Awake()
	{
		_singleton = this;
		isTimePaused = false;

		SetTimeScale(1.0f);

		// Baseline so the first RealDelta spans one frame, not the time since startup.
		prevRealTime = Time.realtimeSinceStartup;
	}
	
	private void Update()
	{
		realDeltaTime = Time.realtimeSinceStartup - prevRealTime;
		prevRealTime = Time.realtimeSinceStartup;
		
		if(isTimePaused){
			return;
		}

		switch(currentMode){
		case eTimeMode.slowmo:
			// Counts down in scaled time, so the effect lasts longer in real seconds than its
			// summed length.
			slowmoTimeLeft -= Time.deltaTime;
			if(slowmoTimeLeft <= 0f){
				StopSlowMo(true);
			}else{
				// E.g. scale 0.2 with 0.2/0.6/0.2 s: at 0.9 s left t is 0.1 and the scale 0.6, at
				// 0.5 s it holds 0.2, and at 0.1 s left it is back at 0.6.
				float t = slowmoTimeLeft;
				if(timeFadeOut > 0f && t <= timeFadeOut){
					SetTimeScale(Mathf.Lerp(1f, slowmoScale, t*timeFadeOutMul));
				}else{
					t -= timeFadeOut + timeFixed;
					if(t <= 0f){
						SetTimeScale(slowmoScale);
					}else{
						SetTimeScale(Mathf.Lerp(slowmoScale, 1f, t*timeFadeInMul));
					}
				}
			}
			break;
		}
	}

	//=============================================================
	// Managed slowmo class
	//=============================================================
	[System.Serializable]
	public class SlowMoEntity{
		public string id = "default";
		public float slowmoScale = 1.0f;
		public float timeFadeIn = 0.2f;
		public float timeFixed = 0.6f;
		public float timeFadeOut = 0.2f;

		public SlowMoEntity(string idName, float scale, float fadeIn, float fixedTime, float fadeOut)
		{
			id = idName;
			slowmoScale = scale;
			timeFadeIn = fadeIn;
			timeFixed = fixedTime;
			timeFadeOut = fadeOut;
		}
	}

	/// <summary>
	/// Presets looked up by id in StartSlowMo(string); the first match wins.
	/// </summary>
	public SlowMoEntity[] slowmoList;
}
