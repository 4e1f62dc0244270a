using System;
using UnityEngine;

[Serializable]
public class EnemyBrainParams
{
	public float teleportModelFadeInTime;
	/// <summary>
	/// Brain tuning. Distances are world units and times are seconds. A negative chaseDistance is
	/// measured behind the enemy.
	/// </summary>
	public float leftBound = -1000f;
	public float horizontalWaitSpeed = 150f;		// Horizontal wait speed
	public float chaseDistance = -250f;				// Chase distance (this far the enemy start chase)
	public float catchDistance = 110f;
	public float damageRadius = 1000f;				// Damage radius (set in the inspector if need to change)
	public float verticalOffset = 70f;
	public float verticalSpringiness = 2f;			// Spring coefficient
	public float verticalSpringinessInManeuver = 1f;
	public float horizontalRelativeSpeed = 6.5f;	// Relative speed and catchDistance change in tune
	public string	colliderTieBone = "root/Hips_Joint";			// bone to tie with. if null tie to first bone
	public float otherBrainPushRadius = 100f; // Radius for pushing on other enemies who are nearby
	public float teleportInDelay = 0.2f;		// Delay in in animation teleportation
	public float teleportOutDelay = 0.6f;		// Delay in out animation teleportation
	public float teleportModelFadeOutTime = 1.5f;	// How much time it takes to fade out the model
	public float teleportModelFadeTime = 0.3f;		// How much time it takes to fade in or out the model
	public float teleportTimeLength = 2f;			// How much time it takes to transport the body from one point to another
}
