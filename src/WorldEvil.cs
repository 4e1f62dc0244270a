/*
 * Controls a chasing creature as a singleton state machine. StartEvil puts it in wait, hidden and
 * parked at maxDist ahead of the player; when the wait ends it appears and approaches, shrinking
 * its x distance from maxDist to minDist over moveTimeout, then attacks, and the attack kills the
 * player through PlayerController when its timer ends. MakeGrowing sends it away or lengthens the
 * wait, ExternControl lets other code force approaches, pauses and retreats, and finalAway
 * disables it for good. Position is set only in MoveByPlayer, relative to the player.
 */
using System;
using UnityEngine;

public class WorldEvil : MonoBehaviour
{
	public UnityEngine.Animation refAnim;
	public UnityEngine.Renderer refRender;
	public GameObject refEvilObj;
	public ParticleSystem [] refParticles;
	public PlayerDeathType playerDeathType = PlayerDeathType.impact;
	
	public EvilBehaviour behaviour = new EvilBehaviour();
	public AttackBehaviour attackBehaviour = new AttackBehaviour();
	public SoundsDescribe sounds = new SoundsDescribe();
	
	/// <summary>
	/// Starts at none so the inactive state set in Awake is not skipped by the same-state check.
	/// </summary>
	private eEvilState curState = eEvilState.none;
	private Transform refTransform;
	
	/// <summary>
	/// timeleft counts down within the current state, maxTimeleft is the full wait or move span,
	/// and mulTimeleft is one over the span the distance is lerped against.
	/// </summary>
	private float timeleft;
	private float maxTimeleft;
	private float mulTimeleft;
	/// <summary>
	/// playerDist is the creature's x offset ahead of the player; awayDist is that offset when a
	/// retreat began.
	/// </summary>
	private float playerDist;
	private float awayDist;
	private float movePauseTimeout;
	private Vector3 attackBaseOffset = Vector3.zero;
	
	/// <summary>
	/// Cleared by finalAway; afterwards SetState accepts only awayFinal and inactive.
	/// </summary>
	private bool enableEvil = true;

	public enum eControlId {
		undefine		= -1,
		none			= 0,
		moveToPlayer	= 1,
		pauseMove		= 2,
		finalAway		= 3,
		awayOneShot		= 4,
	};

	private enum eEvilState {
		none			= -1,
		wait			= 0,
		move			= 1,
		attack			= 2,
		away			= 3,
		awayFinal		= 4,
		awayOneShot		= 5,
		inactive		= 6,
	};

#region ===Singleton=============================================================================
	/// <summary>
	/// Set by the latest Awake, so a second WorldEvil replaces the first.
	/// </summary>
	private static WorldEvil _singleton = null;
	public static WorldEvil instance {
		get {
			return _singleton;
		}
	}
#endregion Singleton
	
	void Awake()
	{
		_singleton = this;
		enableEvil = true;
		SetState(eEvilState.inactive);
		// The first wait also covers prestartPausa; StartEvil sets the same sum after entering
		// wait.
		timeleft = behaviour.prestartPausa + behaviour.waitTimeout;
		refTransform = transform;
	}
	
	void Start()
	{
		MakeVisible(false);
	}

	void SetState(eEvilState state)
	{
		if (curState == state)
			return;
		if (! enableEvil && state != eEvilState.awayFinal && state != eEvilState.inactive)
			return;
		switch(state)
		{
		case eEvilState.wait:
			maxTimeleft = behaviour.waitTimeout;
			timeleft = maxTimeleft;
			MakeVisible(false);
			break;
		case eEvilState.move:
			maxTimeleft = behaviour.moveTimeout;
			mulTimeleft = 1.0f / maxTimeleft;
			movePauseTimeout = 0;
			// Resuming from away keeps the current distance: with minDist 100, maxDist 800 and
			// playerDist 450, k is 0.5, so timeleft becomes 2.5 of 5 s and the approach continues
			// from 450.
			if (curState == eEvilState.away) {
				float k = Mathf.Clamp01((playerDist - behaviour.minDist)
				                        / (behaviour.maxDist - behaviour.minDist));
				timeleft = k * maxTimeleft;
				playerDist = Mathf.Lerp(behaviour.minDist, behaviour.maxDist,
				                        timeleft * mulTimeleft);
			} else {
				timeleft = maxTimeleft;
				playerDist = behaviour.maxDist;
			}
			MoveByPlayer();
			break;
		case eEvilState.attack:
			if (refAnim != null)
				refAnim.Play("attack");
			timeleft = behaviour.attackTimeout;
			// The offset from the player at attack start is the origin of the attack motion in
			// MoveByPlayer.
			attackBaseOffset = refTransform.position
				 - PlayerController.instance.transform.position;
			if (sounds.attack.sound != null) {
				SoundEnvironment.Launch2DSound(
					sounds.attack.sound, sounds.attack.volume,
					0, -1);
			}
			break;
		case eEvilState.away:
		case eEvilState.awayOneShot:
		case eEvilState.awayFinal:
			if (refAnim != null) {
				refAnim.Stop();
				refAnim.Play("away");
			}
			// mulTimeleft spans only goAwayTimeout while timeleft adds goAwayStayTimeout, so with
			// defaults 1.7 s the clamped factor holds the creature at awayDist until 0.7 s remain,
			// then it slides out to maxDist.
			timeleft = behaviour.goAwayTimeout;
			mulTimeleft = 1.0f / timeleft;
			timeleft += behaviour.goAwayStayTimeout;
			awayDist = playerDist;
			// Retreat sound is skipped only when the creature is 900 or more away, which needs a
			// maxDist above the default 800.
			if (sounds.away.sound != null && playerDist < 900) {
				SoundEnvironment.Launch2DSound(
					sounds.away.sound, sounds.away.volume,
					0, -1);
			}
			break;
		case eEvilState.inactive:
			MakeVisible(false);
			break;
		}
		curState = state;
	}
	
	public void StartEvil()
	{
		if (enableEvil) {
			SetState(eEvilState.wait);
			timeleft = behaviour.prestartPausa + behaviour.waitTimeout;
		}
	}

	public void StopEvil()
	{
		SetState(eEvilState.inactive);
	}
	
	void Update()
	{
		switch(curState)
		{
		case eEvilState.attack:
			MoveByPlayer();
			// timeleft is set to -1 after firing so PlayerDeath is called once per attack.
			if (timeleft >= 0) {
				timeleft -= Time.deltaTime;
				if (timeleft <= 0) {
					timeleft = -1;
					PlayerController.instance.PlayerDeath(playerDeathType);
				}
			}
			break;
		case eEvilState.wait:
			timeleft -= Time.deltaTime;
			if (timeleft <= 0) {
				MakeVisible(true);
				SetState(eEvilState.move);
			} else {
				// While waiting, the hidden creature tracks the player's x at maxDist; its height
				// is not adjusted in wait.
				playerDist = behaviour.maxDist;
				MoveByPlayer();
			}
			break;
		case eEvilState.move:
			if (refAnim != null && ! refAnim.isPlaying) {
				refAnim.Play("move");
			}
			// A pause from MovePause or pauseMove freezes the approach timer until
			// movePauseTimeout runs out.
			if (timeleft > 0) {
				if (movePauseTimeout <= 0){
					timeleft -= Time.deltaTime;
				}
				else {
					movePauseTimeout -= Time.deltaTime;
					if (movePauseTimeout <= 0)
						movePauseTimeout = 0;
				}
				if (timeleft <= 0)
					timeleft = 0;
			}
			if (timeleft > 0) {
				// Distance shrinks linearly: with moveTimeout 5 and 1 s left, the factor is 0.2
				// and the distance 100 + 0.2 * 700 = 240.
				playerDist = Mathf.Lerp(behaviour.minDist, behaviour.maxDist,
				                        timeleft * mulTimeleft);
				MoveByPlayer();
			} else {
				playerDist = behaviour.minDist;
				// The attack waits until any away animation has finished.
				if (refAnim == null || ! refAnim.IsPlaying("away")) {
					SetState(eEvilState.attack);
				}
			}
			break;
		case eEvilState.away:
		case eEvilState.awayOneShot:
			timeleft -= Time.deltaTime;
			if (timeleft <= 0) {
				SetState(eEvilState.wait);
			} else {
				// A normal retreat turns back into an approach as soon as
				// GrassGifManager.instance.IsGrowing() returns false; awayOneShot always plays out
				// the full retreat.
				if (curState != eEvilState.awayOneShot && ! GrassGifManager.instance.IsGrowing()) {
					SetState(eEvilState.move);
				} else {
					playerDist = Mathf.Lerp(behaviour.maxDist, awayDist,
					                        Mathf.Clamp01(timeleft * mulTimeleft));
					MoveByPlayer();
				}
			}
			break;
		case eEvilState.awayFinal:
			timeleft -= Time.deltaTime;
			if (timeleft <= 0) {
				SetState(eEvilState.inactive);
			} else {
				playerDist = Mathf.Lerp(behaviour.maxDist, awayDist,
				                        Mathf.Clamp01(timeleft * mulTimeleft));
				MoveByPlayer();
			}
			break;
		}
	}
	
	void MoveByPlayer()
	{
		Vector3 pos = refTransform.position;
		Vector3 tpos = PlayerController.instance.transform.position;
		tpos.z = pos.z;
		// With defaults animTimeAdd 0 and animTimeMul 2, attack clip normalizedTime 0.25 gives k
		// 0.5, midway between the start offset and attackPoint; without refAnim the position is
		// left unchanged.
		if (curState == eEvilState.attack) {
			float k = 0;
			if (refAnim != null) {
				k = (refAnim ["attack"].normalizedTime
				     - attackBehaviour.animTimeAdd) * attackBehaviour.animTimeMul;
				k = Mathf.Clamp01(k);
				Vector3 pos0 = tpos + attackBaseOffset;
				Vector3 pos1 = tpos + attackBehaviour.attackPoint;
				pos = Vector3.Lerp(pos0, pos1, k);
			}
		} else {
			pos.x = tpos.x + playerDist;
			if (curState != eEvilState.wait) {
				float h = PathTimeline.instance.GetHeightByX(pos.x);
				// A height below -200 is replaced by flyHeight alone instead of having flyHeight
				// added.
				if (h < -200) {
					h = behaviour.flyHeight;
				} else {
					h += behaviour.flyHeight;
				}
				// The target is raised to at least fromPlayerHeight above the player.
				float h1 = tpos.y + behaviour.fromPlayerHeight;
				if (h1 > h)
					h = h1;
				// y eases toward the target; at 60 fps it closes about 3% of the gap per frame.
				pos.y = Mathf.Lerp(pos.y, h, Time.deltaTime * 2);
			}
		}
		refTransform.position = pos;
	}

	public void ExternControl(eControlId controlId, float fParam)
	{
		switch (controlId) {
		case eControlId.moveToPlayer:
			// timeleft is overwritten after SetState while mulTimeleft still uses moveTimeout, so
			// fParam 2.5 with moveTimeout 5 puts the creature at the halfway distance.
			SetState(eEvilState.move);
			timeleft = fParam;
			break;
		case eControlId.pauseMove:
			MovePause ();
			// fParam replaces the pause length MovePause set, even when shorter.
			movePauseTimeout = fParam;
			break;
		case eControlId.finalAway:
			enableEvil = false;
			SetState(eEvilState.awayFinal);
			break;
		case eControlId.awayOneShot:
			SetState(eEvilState.awayOneShot);
			break;
		}
	}

	public void MovePause()
	{
		// MovePause only lengthens a pause, never shortens it.
		if (movePauseTimeout < behaviour.movePauseTimeout) {
			movePauseTimeout = behaviour.movePauseTimeout;
		}
	}
	
	public void MakeGrowing()
	{
		switch(curState)
		{
		case eEvilState.wait:
			// Each call grows the wait limit by deltaTime times timeoutGrowSpeed, clamped between
			// waitTimeout and maxWaitTimeout, and restarts the countdown from it, so calling it
			// every frame keeps the creature from appearing.
			if (maxTimeleft < behaviour.maxWaitTimeout) {
				maxTimeleft = Mathf.Clamp(maxTimeleft +
										  Time.deltaTime * behaviour.timeoutGrowSpeed,
				                          behaviour.waitTimeout,
				                          behaviour.maxWaitTimeout);
			}
			timeleft = maxTimeleft;
			break;
		case eEvilState.move:
		case eEvilState.attack:
			// Any approach or attack turns into a retreat, abandoning the pending death timer.
			SetState(eEvilState.away);
			break;
		}
	}
	
	private void MakeVisible(bool isVisible)
	{
		if (isVisible) {
			// Placed at maxDist before being shown, so it does not appear at its old position.
			playerDist = behaviour.maxDist;
			MoveByPlayer();
			if (refRender != null)
				refRender.enabled = true;
			if (refEvilObj != null) {
				refEvilObj.SetActiveRecursively(true);
			}
			if (refParticles != null) {
				foreach (ParticleSystem r in refParticles) {
					// Particles are cleared and their objects reactivated so each appearance
					// starts the effects fresh.
					r.Clear();
					r.gameObject.SetActiveRecursively(false);
					r.gameObject.SetActiveRecursively(true);
					r.time = 0;
					r.Play ();
				}
			}
		} else {
			if (refAnim != null)
				refAnim.Stop();
			if (refRender != null)
				refRender.enabled = false;
			if (refEvilObj != null) {
				refEvilObj.SetActiveRecursively(false);
			}
			if (refParticles != null) {
				foreach (ParticleSystem r in refParticles) {
					r.Stop();
				}
			}
		}
	}
	
	/// <summary>
	/// Timers are in seconds, as they are counted down by deltaTime; distances are x offsets ahead
	/// of the player.
	/// </summary>
	[System.Serializable]
	public class EvilBehaviour
	{
		public float waitTimeout = 2;
		public float maxWaitTimeout = 3;
		public float timeoutGrowSpeed = 1;
		
		public float moveTimeout = 5;
		public float maxDist = 800;
		public float minDist = 100;
		public float flyHeight = 300;
		public float fromPlayerHeight = 100;
		public float movePauseTimeout = 0.5f;
		
		public float goAwayTimeout = 0.7f;
		public float goAwayStayTimeout = 1;
		
		public float attackTimeout = 0.7f;
		
		public float prestartPausa = 3.0f;
	}
	
	[System.Serializable]
	public class AttackBehaviour
	{
		public float animTimeAdd = 0.0f;
		public float animTimeMul = 2.0f;
		public Vector3 attackPoint = Vector3.zero;
	}
	
	[System.Serializable]
	public class SoundsDescribe
	{
		public SoundEnvironment.SoundDescriber away = new SoundEnvironment.SoundDescriber();
		public SoundEnvironment.SoundDescriber attack = new SoundEnvironment.SoundDescriber();
	}
}
