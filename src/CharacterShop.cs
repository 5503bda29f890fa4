/*
 * Shows playable characters and unlocks them. UpdateCharacterShop labels each button from the
 * profile's referral tokens and unlocked characters, and binds free unlocks to UnlockCharacter.
 * UnlockCharacter picks a server call and passes UpdateCharacterShop as its callback, so the
 * buttons are rebuilt once the server answers. Instance() lets code outside the scene, such as the
 * purchase handler, reach the shop.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EvvoNex.Api;

public class CharacterShop : MonoBehaviour
{
    public GameObject[] buttons;
	public GameObject restoreButton;

    private static CharacterShop _characterShop;

    void OnEnable()
        {
            UpdateCharacterShop();
            restoreButton.SetActive(false);
        }

    /// <summary>
    /// On the first call it finds the shop with FindObjectOfType and caches it in the static field;
    /// if there is none, it logs an error and returns null.
    /// </summary>
    public static CharacterShop Instance()
    {
        if (!_characterShop) {
            _characterShop = FindObjectOfType(typeof (CharacterShop)) as CharacterShop;
            if (!_characterShop)
                Debug.LogError("There needs to be one active CharacterShop script on a GameObject in your scene.");
        }
        
        return _characterShop;
    }

    public void UnlockCharacter(string character, bool inAppPurchase = false, string receipt = null)
    {
        // In-app unlocks take precedence and carry the store receipt; the referral route is used
        // only while the profile reports at least one token; otherwise nothing is sent and the
        // buttons are just refreshed.
        if (inAppPurchase) {
            Singleton<ApiCaller>.Instance.StartCoroutine(Api.UnlockCharacterWithInapp(character, receipt, UpdateCharacterShop));
        } else if (Globals.profile.ReferralTokensAvailable > 0) {
            Singleton<ApiCaller>.Instance.StartCoroutine(Api.UnlockCharacterWithReferral(character, UpdateCharacterShop));
        } else {
            Debug.Log("NoMoreTokens");
            UpdateCharacterShop();
        }
    }

    public void UpdateCharacterShop()
    {
        for (var i = 0; i < buttons.Length; i++) {
            GameObject shopButton = buttons[i];

            // Button index i maps to CharacterType value i + 1, so buttons[0] shows character type
            // 1; the array must follow that enum order.
            string character_name = Character.CharactersNames[(CharacterType)(i + 1)];

            if (Globals.profile.ReferralTokensAvailable > 0) {
                shopButton.GetComponentInChildren<ShopCharacterButton>().price.text = "UNLOCK FOR FREE";
                // Listeners are cleared before one is added, so repeated refreshes do not stack
                // several unlock calls on one button.
                shopButton.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
                // character_name is declared inside the loop, so each delegate captures its own
                // name rather than the last one.
                shopButton.GetComponentInChildren<Button>().onClick.AddListener ( delegate {
                    UnlockCharacter(character_name);
                } );
            } else {
                shopButton.GetComponentInChildren<ShopCharacterButton>().price.text = "LOCKED";
            }

            // This check runs last, so its label and disabled state override the token labels set
            // above.
            if (Globals.profile.CharacterUnlocked(character_name)) {
                shopButton.GetComponent<Button>().onClick.RemoveAllListeners();
                shopButton.GetComponent<Button>().interactable = false;
                shopButton.GetComponentInChildren<ShopCharacterButton>().price.text = "UNLOCKED";
            }
        }
    }
}
