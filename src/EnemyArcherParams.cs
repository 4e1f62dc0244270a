using System;
using UnityEngine;

[Serializable]
public class EnemyArcherParams
{
	public Mesh arrowMesh;
	public Material arrowMaterial;
	/// <summary>
	/// Archer tuning. Distances are world units and times are seconds.
	/// </summary>
	public float leftBound = -620f;
	public float shootingDelay = 0.1f;	// Delay before arrow flies
	public float waitTime = 1f;		// Delay before next arrow can be shot
	public float attackDistance = 300f;	// Activity distance
	public float aimingDelay = 0.5f;	// Delay before aiming
	public float aimingTime = 5f;		// Aiming time before arrow flies
	public float vulnerabilityDistance = 200f;
	public float arrowPower = 4000f;
	public string jointBodyName = "Root/Hips_Joint/Spine";
	public string jointArrowName = "Root/Hips_Joint/Spine/Arm_Right/Elbow_Right/Hand_Right/Bow/Arrow";
}
