/*
 * Shows one currency amount and animates its label counting up to the new total after an
 * increment.
 */
using UnityEngine;
using TMPro;

public class Currency : MonoBehaviour
{
    public CurrencyType type;
    public TextMeshProUGUI textNumber;

    private int _amount;
    private bool _increment;
    private float _incrementTime = 0;

    private int _refreshing;

    public void SetAmount(int amount)
    {
        _amount = amount;
    }

    public void Increment(int increment)
    {
        this._increment = true;
        this._amount += increment;

        this._refreshing = increment;
    }

    public void Update()
    {
        if (_increment)
        {
            _incrementTime += Time.deltaTime;

            // The shown value is the total minus a shrinking remainder: after +20 to reach 100
            // with a 1 s increment time, the label reads 100 - 10 = 90 halfway through.
            float refresh = (int) Mathf.Lerp(_refreshing, 0, _incrementTime / Constants.CURRENCEY_INCREMENT_TIME);
            textNumber.text = (_amount - refresh).ToString();

            if(_incrementTime >= Constants.CURRENCEY_INCREMENT_TIME)
            {
                _incrementTime = 0;
                this._refreshing = 0;
                _increment = false;
            }
        }
    }
}
