/*
 * Button handler that asks the player in a modal whether to connect Facebook and, on yes, starts
 * the login with connectCallback.
 */
using System.Collections.Generic;
using UnityEngine;


public class FbConnect : MonoBehaviour
{
    public System.Action connectCallback;

    public void Click()
    {
        ModalManager.Instance().NewModal(
            "Connect with Facebook to see your friends progression and best scores!",
            new List<ModalButton>() { new ModalButton("Yes!", () => { FacebookManager.Instance.Login(connectCallback); }), new ModalButton("No...") },
            Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT
        );
    }
}
