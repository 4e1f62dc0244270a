// Stands in for the store's billing plug-in: it answers unpaid, every buy request ends in a refusal.
using UnityEngine;

namespace com.valsarix.iap
{
	public static class InAppPurshase
	{
		// The answer for a test's own run (its callers read "ok" as bought); nothing in the project sets it.
		public static string testResponse = null;

		static bool isReady = false;
		static bool isRequested = false;

		public static void StartPurchase(bool flag)
		{
			isReady = true;
		}

		public static bool IsPurchaseReady()
		{
			return isReady;
		}

		public static string GetProductPrice(int productIdx)
		{
			return "n/a";
		}

		public static bool RequestForBuy(int productIdx)
		{
			Debug.Log("InAppPurshase: buy request for product " + productIdx);
			isRequested = true;
			return true;
		}

		// string.Empty while nothing is pending; otherwise the answer, given once: "refused".
		public static string GetResponseForBuy()
		{
			if (!isRequested)
			{
				return string.Empty;
			}
			isRequested = false;
			string answer = testResponse != null ? testResponse : "refused";
			Debug.Log("InAppPurshase: " + answer);
			return answer;
		}

		public static void FinishPurchase()
		{
			isReady = false;
			isRequested = false;
		}
	}
}
