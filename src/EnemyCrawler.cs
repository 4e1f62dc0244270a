/*
 * Drives an enemy through a scripted list of TrackPoint steps, each giving a crawler state, a
 * horizontal speed and optional ending conditions based on distance travelled or distance to the
 * player. OnPlayerEnter starts the list at step 0. ChangeTrackTo turns each crawler state into a
 * DangerObject state through SetObjectState, and the OnEnterToState and OnExitFromState hooks then
 * play animations and switch the bad grass effect on and off. DangerUpdate moves the enemy each
 * frame and advances to the next step when an ending is met; once the last step is reached it
 * stays there. When the player's collider touches the enemy, it switches to attack, which deals
 * the hit and moves to destroy.
 */
using UnityEngine;



public class EnemyCrawler : DangerObject
{ 
	
	/// <summary>
	/// A step ends by distance only when endingDistance is above 0, and by player distance only
	/// when endingPlayerDistance is above -5000, so the default values turn both checks off.
	/// </summary>
	[System.Serializable]
	public class TrackPoint
	{
		public eCrawlerState state;
		public float horzSpeed;
		public float endingDistance = -1f;
		public float endingPlayerDistance = -10000f;
	};
	
	public enum eCrawlerState
	{
		idle,
		run,
		dig,
		ambush,
		destroy,
		stand,
		inactive,
	};
	
	/// <summary>
	/// Subtracted from the start x in GetDangerLeft, and from the current x in the editor variant.
	/// </summary>
	public		float 			leftBound = 900f;
	/// <summary>
	/// Seconds spent in run before the bad grass effect is turned on.
	/// </summary>
	public		float 			badGrassDelay = 0.5f;
	public PlayerDeathType playerDeathType = PlayerDeathType.impact;
	
	private	Vector3 		startPosition;
	public		TrackPoint[] 	track;
	/// <summary>
	/// Set to -1 on player enter so the equality guard in ChangeTrackTo lets step 0 start.
	/// </summary>
	private		int 			curTrackIndex;
	private		float			curTrackStartX;
	
	private		eCrawlerState 	curCrawlerState = eCrawlerState.inactive;
	/// <summary>
	/// Countdown to turning on bad grass; -1 means nothing is pending.
	/// </summary>
	private 	float			leftTime   = -1;
	/// <summary>
	/// Keeps TurnOnBadGrass and TurnOffBadGrass paired: the effect goes off on leaving run or on
	/// being hidden.
	/// </summary>
	private		bool			isOnBadGrass;
	private		bool			triggerIsActivated;

	public 		SlowMoParameters slowMoParameters;
	public		string sampleAnimationName	= "idle";
	
	public override void DangerAwake()
	{
		SamplingAnimation();
		
		startPosition = transform.position;
		isOnBadGrass = false;
	}

	public override void DangerUpdate()
	{
		if (dangerState == eDangerObjectState.inactive)
		{
			return;
		}
		
		bool 	makeMove = false;

		switch (dangerState)
		{
		case eDangerObjectState.wait:
			makeMove = true;
			break;
			
		case eDangerObjectState.run:
			makeMove = true;
			
			// With badGrassDelay 0.5 at a deltaTime of 0.02, the countdown reaches 0 after about
			// 25 frames of run.
			if (leftTime >= 0)
			{
				leftTime -= Time.deltaTime;
				if (leftTime <= 0)
				{
					if (!isOnBadGrass)
					{
						GrassGifManager.TurnOnBadGrass();
						isOnBadGrass = true;
					}
					leftTime = -1;
				}
			}
			
			break;
			
		case eDangerObjectState.prepare:
			
			// Prepare holds the step until the dig clip stops, moving meanwhile, then advances to
			// the next step.
			if (!refAnim.IsPlaying("dig"))
			{
				ChangeTrackTo(GetNextTrackIndex());
			}
			else
			{
				makeMove = true;
			}
			
			break;
			
		case eDangerObjectState.ambush:
			
			makeMove = true;
			break;
			
		// The player is hit and the zone is left at once, then the enemy goes straight to destroy
		// in the same frame.
		case eDangerObjectState.attack:

			targetController.OnEnterToDangerZone(this, playerDeathType, eEnemyAttackStyle.nonBreakable);
			targetController.OnExitFromDangerZone(this);
			SetObjectState(eDangerObjectState.destroy);
			
			break;
		}
		
		if (makeMove)
		{
			Vector3 newPosition = transform.position;
			// For example, horzSpeed -200 at a deltaTime of 0.02 moves the enemy 4 units left.
			newPosition.x += track[curTrackIndex].horzSpeed * Time.deltaTime;
			
			if (dangerState == eDangerObjectState.run)
			{
				// Bad flowers are laid over the span between the old and new x, only while
				// running.
				GrassGifManager.instance.flowers.InsertBadFlowers(transform.position.x, newPosition.x);
			}
			
			MoveToPos(newPosition);
			
			// check ending
			
			bool tryEnding = false;
			
			// Measured from curTrackStartX, which ChangeTrackTo sets when a point begins, in either
			// direction.
			if (track[curTrackIndex].endingDistance > 0f)
			{
				if (Mathf.Abs(transform.position.x - curTrackStartX) >= track[curTrackIndex].endingDistance)
				{
					tryEnding = true;
				}
			}

			if (!tryEnding && track[curTrackIndex].endingPlayerDistance > -5000f)
			{
				// Example: with endingPlayerDistance 300, the enemy at x 1250 and the player at
				// 1000, the gap of 250 is below 300, so the step ends.
				if ((transform.position.x - targetController.Position.x) < track[curTrackIndex].endingPlayerDistance)
				{
					tryEnding = true;
				}
			}
			
			if (tryEnding)
			{
				ChangeTrackTo(GetNextTrackIndex());
			}
		}

		base.DangerUpdate();
	}

	public override eDangerType GetDangerType()
	{
		return eDangerType.bomb;
	}
	
	/// <summary>
	/// Based on the start position so the range does not shift while the crawler moves.
	/// </summary>
	public override float GetDangerLeft()
	{
		return startPosition.x - leftBound;
	}
	
	public override float GetDangerLeftInEditor()
	{
		return transform.position.x - leftBound;
	}

	public override void OnPlayerEnter(PlayerController playerController)
	{
		targetController = playerController;
		curTrackIndex = -1;
		
		ChangeTrackTo(0);
		
		triggerIsActivated = false;
	}
	
	/// <summary>
	/// Clamped to the last index; since ChangeTrackTo ignores the current index, the last step is
	/// never left.
	/// </summary>
	int GetNextTrackIndex()
	{
		int newTrackIndex = curTrackIndex + 1;
		if (newTrackIndex >= track.Length)
		{
			newTrackIndex = track.Length - 1;
		}
		return newTrackIndex;
	}
	
	void ChangeTrackTo(int trackIndex)
	{
		if (curTrackIndex == trackIndex)
		{
			return;
		}
		
		if (trackIndex < track.Length)
		{
			eCrawlerState newCrawlerState = track[trackIndex].state;
			eCrawlerState oldCrawlerState = curCrawlerState;
			
			curCrawlerState = newCrawlerState;
			
			switch (newCrawlerState)
			{
			case eCrawlerState.idle:
				
				// Idle and stand both map to wait. dangerState is first set to unused so the
				// switch into wait starts from a different state, and OnEnterToState can then swap
				// between the stand and idle clips.
				if (oldCrawlerState == eCrawlerState.stand)
				{
					dangerState = eDangerObjectState.unused;
				}

				SetObjectState(eDangerObjectState.wait); 
				break;
				
			case eCrawlerState.run:
				SetObjectState(eDangerObjectState.run);
				break;
				
			case eCrawlerState.dig:
				SetObjectState(eDangerObjectState.prepare);
				
				// Slow motion starts only when its scale differs from 1.
				if (slowMoParameters.scale != 1f)
				{
					TimeController.StartSlowMo(slowMoParameters.scale, 
						slowMoParameters.timeFadeIn, slowMoParameters.timeFixed,
						slowMoParameters.timeFadeOut, eSlowMoMode.normal);
				}
					
				break;
				
			case eCrawlerState.ambush:
				SetObjectState(eDangerObjectState.ambush);
				break;
				
			case eCrawlerState.destroy:
				
				SetObjectState(eDangerObjectState.destroy);
				break;
			
			case eCrawlerState.stand:				

				if (oldCrawlerState == eCrawlerState.idle)
				{
					dangerState = eDangerObjectState.unused;
				}
				
				SetObjectState(eDangerObjectState.wait);
				break;
				
			case eCrawlerState.inactive:
				SetObjectState(eDangerObjectState.inactive);
				break;
			}
		}
		else
		{
			// An index past the end marks the crawler inactive but leaves dangerState as it was.
			curCrawlerState = eCrawlerState.inactive;
		}
		
		curTrackStartX = transform.position.x;
		
		curTrackIndex = trackIndex;
	}
	
	/// <summary>
	/// Poses the model at the first frame of sampleAnimationName and then stops, so it shows a
	/// still pose.
	/// </summary>
	void SamplingAnimation()
	{
		refAnim.Play(sampleAnimationName);
		refAnim.Sample();
		refAnim.Stop();
	}

	public override void OnExitFromState(eDangerObjectState state)
	{
		switch (state)
		{
			case eDangerObjectState.run:
				if (isOnBadGrass)
				{
					GrassGifManager.TurnOffBadGrass();
					isOnBadGrass = false;
				}
				break;
		}
	}

	public override void OnEnterToState(eDangerObjectState state)
	{
		switch (state)
		{
		case eDangerObjectState.inactive:
			
			SamplingAnimation();

			triggerIsActivated = false;
			break;
			
		case eDangerObjectState.wait:
			
			// curCrawlerState is set before SetObjectState in ChangeTrackTo, so this check sees
			// the new step.
			if (curCrawlerState == eCrawlerState.stand)
			{
				refAnim.Play("stand");
			}
			else
			{
				refAnim.Play("idle");
			}
			
			break;
			
		case eDangerObjectState.destroy:
			
			refAnim.Play(dangerState == eDangerObjectState.attack ? "explosion_fast" : "explosion");
			break;
			
		case eDangerObjectState.run:
			refAnim.CrossFade("run");
			// Starts the delay counted down in DangerUpdate's run branch.
			leftTime = badGrassDelay;
			break;
			
		case eDangerObjectState.prepare:		
			refAnim.CrossFade("dig");
			break;
			
		case eDangerObjectState.ambush:	
			refAnim.CrossFade("ambush");
			break;
			
		case eDangerObjectState.attack:
			break;
		}
	}

	public override void OnResetDanger()
	{
		// Inactive resamples the pose and clears the trigger flag; the position is then put back
		// to where the enemy stood at awake.
		SetObjectState(eDangerObjectState.inactive);
		
		MoveToPos(startPosition);
	}

	public void OnTriggerEnter(Collider other)
	{
		if (dangerState == eDangerObjectState.inactive)
		{
			return;
		}
		
		// In destroy, the explosion trigger hurts the player only once per activation, and only
		// when the player's own collider enters it.
		if (dangerState == eDangerObjectState.destroy)
		{
			if (triggerIsActivated || !targetController.HaveCollider(other))
			{
				return;
			}
		
			triggerIsActivated = true;
			targetController.OnEnterToDangerZone(this, playerDeathType, eEnemyAttackStyle.nonBreakable);
			targetController.OnExitFromDangerZone(this);
			return;
		}
		
		// Any contact outside destroy marks the trigger, whether or not it was the player's
		// collider.
		triggerIsActivated = true;
		
		if (targetController != null && targetController.HaveCollider(other))
		{
			SetObjectState(eDangerObjectState.attack);
		}
		else
		{
			Debug.LogWarning("Other collider enter!");
		}
	}

	public override void DoVisible(bool makeVisible)
	{
		base.DoVisible(makeVisible);

		// Hiding the enemy also removes bad grass it turned on, since leaving run may not happen
		// while hidden.
		if (!makeVisible && isOnBadGrass)
		{
			GrassGifManager.TurnOffBadGrass();
			isOnBadGrass = false;
		}
	}

}
