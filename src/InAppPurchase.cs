/*
 * Turns store purchase results into rewards. Coin packs credit the profile and report the receipt
 * to the server; character products go through CharacterShop's in-app unlock. Failed purchases are
 * only logged.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using EvvoNex.Api;

public class InAppPurchase : MonoBehaviour
{
    private static Dictionary<string, int> _coinProducts;

    public void PurchaseFulfilled(Product product)
    {
        if (product != null) {
            // Product ids are matched exactly; any id not listed falls to the default branch and
            // grants nothing.
            switch (product.definition.id) {
                case "net.garrarex.evvonex.2000coins":
                case "net.garrarex.evvonex.6000coins":
                case "net.garrarex.evvonex.14000coins":
                case "net.garrarex.evvonex.80000coins":
                    // The store payout quantity is a double and is truncated to int here.
                    int productQuantity = (int)product.definition.payout.quantity;
                    Debug.Log("You Got " + productQuantity + "  coins!");
                    GiveCoins(productQuantity, product.receipt);
                    break;
                
                case "net.garrarex.evvonex.dodo":
                case "net.garrarex.evvonex.marvin":
                case "net.garrarex.evvonex.justin":
                    // The payout data string must be the character name that CharacterShop and the
                    // profile expect.
                    string productName = product.definition.payout.data;
                    Debug.Log("You unlocked " + productName);
                    CharacterShop.Instance().UnlockCharacter(productName, true, product.receipt);
                    break;

                default:
                    Debug.Log(string.Format("Unrecognized productId \"{0}\"", product.definition.id));
                    break;
            }
        }
    }

    public void PurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log(string.Format("Purchase of ProductId \"{0}\" failed", product.definition.id));
    }


	public void GiveCoins(int coins, string receipt)
    {
		// Coins are credited locally at once; the server call runs as a coroutine on ApiCaller,
		// and nothing here waits for it or checks its result.
		Globals.profile.IncrementCoins(coins);
        Singleton<ApiCaller>.Instance.StartCoroutine(Api.CoinsInapp(coins, receipt));
    }
}
