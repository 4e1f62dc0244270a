/*
 * Serializable tuning values for the spider enemy: the bomb prefab and its placement, entry bound,
 * turn and attack distances, speeds, timings and animation fade.
 */
using System;
using UnityEngine;

[Serializable]
public class EnemySpiderParams {
	public GameObject bombPrefab;
	public float bombPosZ;
	public Quaternion bombRotation = new Quaternion(0f, 1.57f, 0f, 1f);
	public float bombOffsetX = -200f;
	public float leftBound = -800f;
	public float turnTimeout = 0.75f;
	public float turnDistance = 350f;
	public float attackDistance = 200f;
	public float prepareHorizontalSpeed = 350f;
	public float vulnerabilityDistance = 100f;
	public float disappearTime = 10f;
	public float attackDamageDelay = 0.2f;
	public float attackAltDamageDelay = 0.2f;
	public float animationFade = 0.2f;
}
