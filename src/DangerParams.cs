/*
 * Inspector-tunable distance settings for obstacle and barrier dangers, with their defaults.
 */
using System;
using UnityEngine;

[Serializable]
public class DangerObstacleParams
{
	public float vulnerabilityDistance = 100f;
}

[Serializable]
public class DangerBarrierParams
{
	public float vulnerabilityDistance = 150f;
	public float activateDistance = 400f;
}
