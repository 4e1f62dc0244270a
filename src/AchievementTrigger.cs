/*
 * Any collider entering this trigger marks achievementId as reached, on every entry.
 */
using UnityEngine;

public class AchievementTrigger : MonoBehaviour
{
	public AchievementSystem.eAchievementID achievementId;
		
	//============ Trigger's behaviour =========================
	
	void OnTriggerEnter(Collider other) {
		AchievementSystem.Reach(achievementId);
	}
}
