/*
 * Sells consumable bonuses for coins. Each ShopBonusButton forwards its purchase to BuyBonus,
 * which checks the balance, records analytics and hands the purchase to the profile, or sends the
 * player to another shop tab when coins run short. UpdateBonusShop redraws the four buttons on
 * Start and on every enable.
 */
using UnityEngine;
using TMPro;
using GameAnalyticsSDK;

public class BonusShop : MonoBehaviour
{
	public ShopBonusButton chili;
	public ShopBonusButton magnet;
	public ShopBonusButton invincible;
	public ShopBonusButton cape;
	AudioSource _buySound;
	public TextMeshProUGUI bonusPrice;
    public GameObject inAppPurchase;

	void Start()
	{
		_buySound = GetComponent<AudioSource>();
		// The cost and a coin sprite tag are appended to the label's existing text; Start runs
		// once per component, so they are appended only once.
		bonusPrice.text = bonusPrice.text + " " + GameParameters.bonus_cost + " <sprite name=coin>";
		UpdateBonusShop();
	}

	void OnEnable()
	{
		UpdateBonusShop();
	}

	public void BuyBonus(BonusType bonus)
	{
		var name = Bonuses.BonusesNames[bonus].ToLower();

        if (Globals.profile.Coins >= GameParameters.bonus_cost) {
			GameAnalytics.NewDesignEvent("Shop:BuyBonus:" + name);
			GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "Coins", GameParameters.bonus_cost, "Shop", name);

			Globals.profile.BuyBonus(bonus);

			if (Globals.soundOn) {
				_buySound.Play();
			}
		} else {
			GameAnalytics.NewDesignEvent("Shop:BuyBonus:NoMoreCoins");
			// Tab 1 is requested; if that tab is hidden, SelectTab moves on to the next active
			// one.
			Singleton<Shop>.Instance.SelectTab(1);
		}
	}

	public void UpdateBonusShop()
	{
		chili.Refresh();
		magnet.Refresh();
		cape.Refresh();
		invincible.Refresh();
	}
}
