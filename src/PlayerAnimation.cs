using UnityEngine;
using System;

/// <summary>
/// Animation Descriptor for each player skin format
/// 
/// </summary>
public class PlayerAnimation : MonoBehaviour
{
	/// <summary>
	/// Animation to Animation blend descriptor:)
	/// </summary>
	[Serializable]
	public class Ani2Ani
	{
		public string id=string.Empty;	///< Source animation name
		public float blend=0.1f;		///< Source->Target blending factor, in seconds
	}

	/// <summary>
	/// Common Animation description, include base native behaviour attributes
	/// Because wrapMode for animation - is 'static'.... in all length of animation we
	/// should support one specific wrap mode. 
	/// </summary>
	[Serializable]
	public class AnimationDescriber
	{
		public string	animationName=string.Empty;		///<	Native animation system name
		public WrapMode wrapMode=WrapMode.Loop;			///< Loop mode
		public float animationSpeedModifier=1.0f;		///< Animation play speed modifier (1 - is default = X sec ....)
		public int layer=-1;							///< Animation layer ( if -1 - then ignored, and setted in native system, else should be 0 -> X )
		public float blend=0.0f;						///< this animation blending factor, in seconds, act on play start.0 - default blending (0.1), X - blend factor;
		public Ani2Ani[] toAnim;						///< Animation spesific to animation blending in sec
	}
	
	/// <summary>
	/// Awake overwrites the lazily found singleton.
	/// </summary>
	static PlayerAnimation _singleton=null;
	public static PlayerAnimation instance {
		get {
			if(_singleton==null) {
				_singleton=FindObjectOfType(typeof(PlayerAnimation)) as PlayerAnimation;
			}
			return _singleton;
		}
	}

	public int currentAnimation = -1;
	AnimationState	currentAniState;
	
	public AnimationDescriber[] animSet;				///< animation descriptor for fixed length table

	ModelSwaper modelManager;

	void Awake()
	{
		_singleton = this;
		
		modelManager = GetComponent<ModelSwaper>();
		
		if (modelManager != null) {
			modelManager.AnimationStartEnum();
			
			// Walks all skins through the swapper's enumerator; stops at -1 after the last model.
			for(Animation a=modelManager.AnimationGetEnum();a != null;modelManager.AnimationNextEnum(),a=modelManager.AnimationGetEnum()) {
				foreach( AnimationState state in a ) {
					int i = FindAnimationByName(state.name);
					if( i >= 0 ) {
						state.wrapMode = animSet[i].wrapMode;
						state.speed = animSet[i].animationSpeedModifier;
						// A layer of -1 leaves the native layer unchanged.
						if ( animSet[i].layer >= 0 ) {
							state.layer = animSet[i].layer;
						}
					}
				}
			}
		}
		// Play first animation if any animation is declared for character
		StartPlay();
	}

	void Update()
	{
		// Cleared each frame so a missing clip or skin leaves no stale state.
		currentAniState = null;
		
		if ( currentAnimation < 0 )
			return;
		
		Animation a = modelManager.AnimationGetCurrent();

		if (a == null)
			return;
		
		currentAniState = a[animSet[currentAnimation].animationName];

		if (currentAniState != null) {
			// Wraps time manually so it stays within one clip length.
			if (currentAniState.time > currentAniState.length) {
				currentAniState.time -= currentAniState.length;
			}
		}
	}

	#region Animation play Phases
	public void StartPlay()
	{
		if (currentAnimation >= 0) {
			int i=currentAnimation;
			// Reset to -1 first; otherwise SwitchAnimation would see the same index and do
			// nothing.
			currentAnimation = -1;
			SwitchAnimation(i,true,false);
		}
	}
	
	public void SampleToFisrtFrame()
	{
		if (currentAniState)  {
			currentAniState.time = 0;
			
			Animation anim = modelManager.AnimationGetCurrent();
			
			anim.Sample();
		}
	}
	
	public void StopCurrent()
	{
		if (currentAniState)
			currentAniState.enabled = false;
	}
	
	public void PauseCurrent(bool isPause )
	{
		if (currentAniState)
			currentAniState.enabled = !isPause;
	}
	#endregion
	
	#region Messages from game code
	public void SwitchAnimation( string id , bool noBlend , bool sincTime )
	{
		int idx = FindAnimationByName( id );
		if ( idx >= 0 )
			SwitchAnimation( idx , noBlend , sincTime );
		else
			Debug.LogError( "Unknown animation " + id );
	}
	
	public AnimationState GetCurentAnimationState()
	{
		return currentAniState;
	}
	#endregion
	
	/// <summary>
	/// Switch animation....
	/// </summary>
	/// <param name='idx'>
	/// Animation index in animation table (AnimationDescriptor)
	/// </param>
	/// <param name='noBlend'>
	/// No blend (immediate, as is - do operation at once).
	/// </param>
	/// <param name='sincTime'>
	/// If setted to true - then action is sync-able with previous (new animation will be played from same time step).
	/// </param>
	public void SwitchAnimation( int idx , bool noBlend , bool sincTime )
	{
		if (!modelManager) return;
		
		Animation anim = modelManager.AnimationGetCurrent();

		if (!anim) return;

		if (idx >= 0 && currentAnimation != idx) {
			if (noBlend) {
				anim.Play(animSet[idx].animationName);
			} else {
				float time = 0.0f;
	
				if (sincTime && currentAnimation >= 0) {
					AnimationState state = anim[animSet[currentAnimation].animationName];
					if (state)
						time = state.time / state.length;
				}
				
				AnimationState nextState=anim[animSet[idx].animationName];
				if (nextState) {
					
					nextState.time=time*nextState.length;

					// Zero or negative blend means the 0.1 s default.
					float blend = 0.1f;
					if (animSet[idx].blend>0) {
						blend=animSet[idx].blend;
					}
					// A per-pair rule overrides the target's own blend.
					blend=GetAni2AniBlend(currentAnimation,idx,blend);
					
					anim.CrossFade(animSet[idx].animationName,blend);
				}
				
				
			}
			currentAnimation = idx;
		}
		
		// Refreshes cached state even when the index is unchanged, e.g. after a skin switch.
		if (currentAnimation>=0) {
			currentAniState=anim[animSet[currentAnimation].animationName];
		}
	}

	/// <summary>
	/// Gets the blend time between named animations.
	/// </summary>
	/// <returns>
	/// The blend time.
	/// </returns>
	/// <param name='nSrc'>
	/// Source animation index in table.
	/// </param>
	/// <param name='nDst'>
	/// Will be played (destination animation) index in table.
	/// </param>
	/// <param name='defBlend'>
	/// Def if no explicit rule found for src->dst blend.
	/// </param>
	public float GetAni2AniBlend(int nSrc,int nDst,float defBlend)
	{
		float bld=defBlend;
		if ((nSrc>=0)&&(nSrc<animSet.Length)&&(nDst>=0)&&(nDst<animSet.Length)) {
			string next=animSet[nDst].animationName;
			// First matching pair rule wins; an empty toAnim keeps the default.
			foreach(Ani2Ani aa in animSet[nSrc].toAnim) {
				if (aa.id==next) {
					bld=aa.blend;
					break;
				}
			}
		}
		return bld;
	}
	
	/// <summary>
	/// Finds the animation by name.
	/// </summary>
	/// <returns>
	/// The animation by name. (-1 is not found - error on it)
	/// </returns>
	/// <param name='id'>
	/// Animation name.
	/// </param>
	public int FindAnimationByName(string id)
	{
		for (int i = 0; i < animSet.Length; i++) {
			if (animSet[i].animationName == id) {
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Gets the animation length.
	/// </summary>
	/// <returns>
	/// The animation length in seconds.
	/// </returns>
	/// <param name='name'>
	/// Name of animation declared in code/model
	/// </param>
	public float GetAnimationLength(string name)
	{
		// Zero means no swapper, skin or clip was found.
		if ( modelManager == null )
			return 0.0f;
		
		Animation anim = modelManager.AnimationGetCurrent();
		
		if ( anim == null )
			return 0.0f;
		
		AnimationState state=anim[name];
		if ( state == null )
			return 0.0f;
		
		return state.length;
	}
}
