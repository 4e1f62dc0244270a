/*
 * In-app store screen driven by event strings. StartShow hides all entries and starts the store
 * connection, and Update polls until the store is ready. It then shows the full-version entry in
 * the free version, or the priced product entries otherwise. A buy hides the entries and Update
 * polls the response: ok adds crystals or sets the unlock flag and logs analytics, and any reply
 * restores the entries. The screen is a singleton that stays inactive until shown.
 */
using UnityEngine;
using com.valsarix.iap;

public class ScreenStore : EventExecutor
{
	public TextMesh[]				buyProducts;
	public TextMesh					buyText;
	public GameObject				buyFullVersion;
	public TextMesh					buyFullVerText;
	
	bool							buyMenuReady;
	bool							isWaitAsync;
	int								buyIndex;
	
	private static ScreenStore _singleton = null;
	public static ScreenStore instance
	{
		get 
		{
			return _singleton;
		}
	}
	
    void Awake()
	{
		_singleton = this;
		gameObject.SetActiveRecursively(false);
		enabled = false;	
	}
	
	void Start ()
	{
	}


	void Update ()
	{
		// Any open death help message is skipped every frame while the store is open.
		if (GuiGameHud.instance != null && GuiGameHud.instance.deathMsgHelp != null &&
			GuiGameHud.instance.deathMsgHelp.gameObject.active)
		{
			GuiGameHud.instance.deathMsgHelp.SkipTutorAction();
		}
		if (buyMenuReady)
		{
			if (isWaitAsync)
			{
				string serverrsp = InAppPurshase.GetResponseForBuy();
				// An empty response means the purchase is still pending, so the entries stay
				// hidden.
				if (serverrsp != string.Empty)
				{
					if (serverrsp == "ok")
					{
						int addMoneys = 0;
						switch (buyIndex)
						{
						// Products 0 to 2 give 5, 15 or 30 times ghostCost; if ghostCost were 10,
						// product 1 would add 150 crystals.
						case 0:
							addMoneys = 5 * GuiGameHud.ghostCost;
							break;
						case 1:
							addMoneys = 15 * GuiGameHud.ghostCost;
							break;
						case 2:
							addMoneys = 30 * GuiGameHud.ghostCost;
							break;
						case 3:
							PlayerPrefs.SetInt("unlockfull", 1);
							break;
						}
						if (addMoneys > 0)
						{
							int crystalCount = GameDataStorage.GetCrystalSummary();
							GameDataStorage.SetCrystalSummary(crystalCount + addMoneys);
							GameStatistic.instance.PurshaseGems(addMoneys);
							GuiGameHud.UpdateCrystalProgress();
							
							/* If user hasn't bought anything before, log event */
							if(!PlayerPrefs.HasKey("userHasBoughtSomething"))
							{
								PlayerPrefs.SetInt("userHasBoughtSomething", 1);
								AnalyticsManager.LogEvent("uniquePayingUser");
							}
						
							// buyGems counts ghosts, not crystals: 150 crystals at cost 10 adds
							// 15.
							int buyCounter = PlayerPrefs.GetInt("buyGems", 0) + (addMoneys / GuiGameHud.ghostCost);
							PlayerPrefs.SetInt("buyGems", buyCounter);
							AnalyticsManager.LogEventWithParam("purchaseMade", "IAP", "com.example.totemrunner.f" + (buyIndex + 1));
						}
					}
					// Any non-empty response ends the wait, and a non-ok one credits nothing.
					isWaitAsync = false;
					if (ChooseLevelGUI.IsFreeVersion())
					{
						if (buyFullVersion != null)
						{
							buyFullVersion.SetActiveRecursively(true);
						}
					}
					else
					{
						if (buyProducts != null)
						{
							for (int i = 0; i < buyProducts.Length; i++)
							{
								if (buyProducts[i] != null)
								{
									buyProducts[i].gameObject.SetActiveRecursively(true);
								}
							}
						}
					}
					if (buyText != null)
					{
						buyText.gameObject.active = false;
					}
				}
			}
		}
		else if (InAppPurshase.IsPurchaseReady())
		{
			buyMenuReady = true;
			string productPriceStr = InAppPurshase.GetProductPrice(0);
			// A missing price for product 0 counts as a failed connection; the menu is still
			// marked ready but no entries are shown.
			if (productPriceStr == null || productPriceStr == string.Empty)
			{
				if (buyText != null)
				{
					buyText.text = "Unable connect to store";
				}
			}
			else 
			{
				if (buyText != null)
				{
					buyText.gameObject.active = false;
				}
				if (ChooseLevelGUI.IsFreeVersion())
				{
					if (buyFullVersion != null)
					{
						buyFullVersion.SetActiveRecursively(true);
					}
					if (buyFullVerText != null)
					{
						buyFullVerText.text = ChooseLevelGUI.GetBuyProductText(3);
					}
				}
				else
				{
					if (buyProducts != null)
					{
						for (int i=0; i < buyProducts.Length; i++)
						{
							if (buyProducts[i] != null)
							{
								buyProducts[i].gameObject.SetActiveRecursively(true);
								buyProducts[i].text = ChooseLevelGUI.GetBuyProductText(i);							
							}
						}
					}
				}
			}
		}
	}
	
	public void StartShow ()
	{
		enabled = true;
		// The pause screen is hidden while the store is open and restored in StopShow.
		if (GuiGameHud.instance.GetGuiState() == GuiGameHud.eGuiGameHudState.pause)
		{
			GuiGameHud.instance.pauseScreen.Enabled (false);
		}
		gameObject.SetActiveRecursively(true);

		if (buyProducts != null)
		{
			foreach (TextMesh item in buyProducts)
			{
				item.gameObject.SetActiveRecursively(false);
			}			
		}
		if (buyFullVersion != null)
		{
			buyFullVersion.SetActiveRecursively(false);
		}
		if (buyText != null)
		{
			buyText.text = "Connecting to store";
		}
		// Clearing readiness makes Update wait for the store again before showing entries.
		buyMenuReady = false;
		InAppPurshase.StartPurchase(false);
	}
	
	public void StopShow ()
	{
		gameObject.SetActiveRecursively(false);	
		enabled = false;
		if (GuiGameHud.instance.GetGuiState() == GuiGameHud.eGuiGameHudState.pause)
		{
			GuiGameHud.instance.pauseScreen.Enabled (true);
		}
	}
	
	public override void StartExecutor (string param)
	{
		base.StartExecutor (param);
		
		// Buy events map to product indices lo 0, med 1, hi 2 and full version 3, and are ignored
		// until the menu is ready.
		switch (param)
		{
		case "exit":
			StopShow();
			break;
		case "BayGhost_lo":
			if (buyMenuReady)
			{
				AddBuyedGhost(0);
			}
			break;
		case "BayGhost_hi":
			if (buyMenuReady)
			{
				AddBuyedGhost(2);
			}
			break;
		case "BayGhost_med":
			if (buyMenuReady)
			{
				AddBuyedGhost(1);
			}
			break;
		case "BuyFullVersion":
			if (buyMenuReady)
			{
				AddBuyedGhost(3);
			}
			break;

 		}
	}
	
	void AddBuyedGhost (int addQ)
	{
		
		// Only indices 0 to 3 are accepted; if RequestForBuy refuses, the screen stays as it was
		// and nothing is polled.
		switch (addQ)
		{
		case 0:
		case 1:
		case 2:
		case 3:
		if (InAppPurshase.RequestForBuy(addQ))
		{
			buyIndex = addQ;
			isWaitAsync = true;
			if (buyFullVersion != null)
			{
				buyFullVersion.SetActiveRecursively(false);
			}
			if (buyProducts != null)
			{
				for (int i=0; i < buyProducts.Length; i++)
				{
					if (buyProducts[i] != null)
					{
						buyProducts[i].gameObject.SetActiveRecursively(false);
					}
				}
			}
			if (buyText != null)
			{
				buyText.text = "Purchase processing";
				buyText.gameObject.active = true;
			}
		}
		break;
		}
	}
}
