/*
 * Holds the price label that CharacterShop sets to the locked, free-unlock or unlocked text.
 */
using UnityEngine;
using TMPro;

public class ShopCharacterButton : MonoBehaviour
{
	public TextMeshProUGUI price;
}
