/*
 * Runs a referral screen. Start shows the player's own code from PlayerPrefs, builds the
 * referred-player list if Globals already holds one, and shows a stored referrer. Each OnEnable
 * asks the API for the referred players again and passes _loadReferredPlayers as the callback that
 * redraws the list. A code typed into the input modal goes to SetReferralCode, and its result
 * comes back into UpdateReferringPlayer, the same method Start uses to show a stored referrer.
 * Globals.referredPlayers and Globals.profile are read here but never written.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EvvoNex.Game
{
    public class ReferralController : MonoBehaviour
    {
        public TextMeshProUGUI referralCode;
        public TextMeshProUGUI referrerUsername;
        public TextMeshProUGUI referralLevel;
        /// <summary>
        /// Parent of the list rows; _loadReferredPlayers destroys its children and rebuilds them on
        /// every redraw.
        /// </summary>
        public GameObject viewPortContent;
        /// <summary>
        /// Row template cloned once per referred player; its first two TextMeshProUGUI children, in
        /// hierarchy order, receive the username and the progression.
        /// </summary>
        public GameObject referredPlayerPanel;
        public GameObject unlockButton;
        public GameObject sendButton;

        // Use this for initialization
        void Start()
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Shop:ReferAFriend");
            referralCode.text = PlayerPrefs.GetString(PrefsKey.ReferralCode);
            // Rows are built only once a list exists; the callback passed in OnEnable redraws the
            // list when its request returns.
            if (Globals.referredPlayers != null)
                _loadReferredPlayers();
            // A stored referrer goes through the success branch of UpdateReferringPlayer, which
            // also hides the send button so a second code can't be sent from this screen.
            if (Globals.profile.Referrer != string.Empty)
                UpdateReferringPlayer(ApiErrorCode.OK, Globals.profile.Referrer);
            // Appends to the label's scene text rather than replacing it.
            referralLevel.text += GameParameters.referral_level_required;
        }

        private void OnEnable()
        {
            // The coroutine runs on the ApiCaller singleton, so it belongs to that object rather
            // than to this one, and the list is re-requested every time the screen is enabled.
            Singleton<ApiCaller>.Instance.StartCoroutine(Api.Api.GetReferredPlayers(_loadReferredPlayers));
        }

        public void ShareReferral()
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Shop:ShareReferalCode");
            // Both the message and the link embed the code as shown in the label; the link is the
            // API base URL followed by a referral path and the code.
            NativeShare.Share("Play Dino Rush Race and use my referral code " + referralCode.text + " to get extra coins!",
                null, Api.Api.Url() + "/r/referral/" + referralCode.text, string.Empty,
                "text/html", false, "Select sharing app");
        }

        private void _loadReferredPlayers()
        {
            // Remove all child entries
            foreach (Transform child in viewPortContent.transform)
            {
                // Destroy takes effect at the end of the frame, so removing children while looping
                // over the transform does not disturb the loop.
                Destroy(child.gameObject);
            }

            foreach (Player player in Globals.referredPlayers)
            {
                GameObject newRankingEntry = Instantiate(referredPlayerPanel);
                newRankingEntry.transform.SetParent(viewPortContent.transform, false);
                // Index 0 and 1 depend on the order of text components in the row's hierarchy, so
                // reordering them in the template swaps username and progression.
                newRankingEntry.GetComponentsInChildren<TextMeshProUGUI>()[0].text = player.username;
                newRankingEntry.GetComponentsInChildren<TextMeshProUGUI>()[1].text = player.progression.ToString();
            }

            // The unlock button is shown only while the profile has at least one referral token.
            if (Globals.profile.ReferralTokensAvailable > 0)
                unlockButton.SetActive(true);
            else
                unlockButton.SetActive(false);
        }

        public void OpenReferralModal()
        {
            Singleton<PersistentCanvas>.Instance.ShowContent(false);
            // Hides the persistent canvas content first, then opens an input modal with
            // SendReferralCode as the callback for the entered text.
            ModalManager.Instance().NewInputModal("Enter your friend referral code",
                SendReferralCode, "Exemple : YZKTS", string.Empty, true, true, 0, 0, Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT);
        }

        public void SendReferralCode(string referralCode)
        {
            // The API's result code and the referrer's name come back to UpdateReferringPlayer.
            Singleton<ApiCaller>.Instance.StartCoroutine(Api.Api.SetReferralCode(referralCode, UpdateReferringPlayer));
        }

        public void UpdateReferringPlayer(ApiErrorCode success, string referrer)
        {
            // OK hides the send button and shows the referrer's name; each of the four known error
            // codes opens a message modal instead, and any other code does nothing.
            if(success == ApiErrorCode.OK)
            {
                sendButton.SetActive(false);
                referrerUsername.gameObject.SetActive(true);
                referrerUsername.text = referrer;
            }
            else if(success == ApiErrorCode.REFERRAL_CODE_ALREADY_SET)
            {
                ModalManager.Instance().NewModal("Referral code already set", Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT, false);
            }
            else if (success == ApiErrorCode.INVALID_REFERRAL_CODE)
            {
                ModalManager.Instance().NewModal("Invalid referral code", Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT, false);
            }
            else if (success == ApiErrorCode.OWN_REFERRAL_CODE)
            {
                ModalManager.Instance().NewModal("You can't use your own referral code", Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT, false);
            }
            else if (success == ApiErrorCode.GODSON_REFERRAL_CODE)
            {
                ModalManager.Instance().NewModal("You can't use your GodSon referral code", Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT, false);
            }
        }
    }
}
