/*
 * Holds a UI Text reference and exposes a public IncrementTicket method.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class IncrementTicketNumber : MonoBehaviour
{
  public Text ticketsNumber;

  public void IncrementTicket()
  {
  }
}
