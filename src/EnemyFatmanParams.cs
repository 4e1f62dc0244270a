/*
 * Serializable tuning values for the fatman enemy's entry, vulnerability and attack distances.
 */
using System;
using UnityEngine;

[Serializable]
public class EnemyFatmanParams
{
	public float leftBound = -800f;
	public float vulnerabilityDistance = 350f;
	public float attackDistance = 450f;
}
