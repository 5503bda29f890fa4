/*
 * Fills the versus panel with the player's name and head plus one slot per opponent, and replays
 * its expand animation each time it is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class VsDisplay : MonoBehaviour
{
    
    public TextMeshProUGUI playerName;
    public Image playerCharacter;
    public List<Image> charactersHeads;
    public List<GameObject> opponentsObj;

    void OnEnable()
    {
        gameObject.GetComponent<Animator>().Play("ExtendVersus");
    }

    public void Init(string player, Sprite playerHead, List<Opponent> opponents) {
        playerName.text = player;
        playerCharacter.sprite = playerHead;
        // opponentsObj and charactersHeads need at least as many entries as there are opponents;
        // slots beyond the count keep their previous state.
        for(int i = 0; i < opponents.Count(); i++) {
            opponentsObj[i].SetActive(true);
            opponentsObj[i].GetComponentInChildren<TextMeshProUGUI>().text = opponents[i].player_name;
            charactersHeads[i].sprite = opponents[i].ghostPlayer.CharacterHead;
        }
    }
}
