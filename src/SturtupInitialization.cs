/*
 * MonoBehaviour whose Awake is empty, so attaching it runs no code.
 */
using UnityEngine;

//=============================================================
// Mono wrapper class
//=============================================================
public class SturtupInitialization : MonoBehaviour
{
	private void Awake()
	{
	}
}
