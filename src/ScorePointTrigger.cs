/*
 * Every collider entry adds score to the addScore statistic and shows "+score sp" at
 * showPointOffset relative to this object.
 */
using UnityEngine;

public class ScorePointTrigger : MonoBehaviour {
	public int score = 0;
	
	public Vector3 showPointOffset = Vector3.zero;
	//============ Trigger's behaviour =========================

	void OnTriggerEnter(Collider other) {
		GameStatistic.instance.AddItem(GameStatistic.eStatisticItem.addScore, score);
		LiftupMessage.ShowMessage("+" + score + " sp", transform.TransformPoint(showPointOffset));
	}
}
