/*
 * Fills the two text labels of a modal with the strings it is given.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewOpponentModal : MonoBehaviour
{
	public Text modalText;
    public Text nbTicketsText;

    public void Init(string modalText, string nbTicketsText){
		this.modalText.text = modalText;
        this.nbTicketsText.text = nbTicketsText; 
	}     
}
