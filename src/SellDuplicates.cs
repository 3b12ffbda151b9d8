/*
 * Quantity picker for selling cards. The buttons step HowManyToSell between 1 and Amount. Each
 * change refreshes a fill bar showing HowManyToSell divided by Amount, and a localized label with
 * the count.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.UI;


public class SellDuplicates : MonoBehaviour
{
    public int Amount;
    public int HowManyToSell;
    public TextMeshProUGUI SellLabel;
    public Image FillBar;
    private int _minimum = 1;

    public void IncreaseCardCount()
    {
        HowManyToSell++;

        // Capped at Amount. Pressing increase at the cap leaves the value unchanged.
        if(HowManyToSell > Amount)
        {
            HowManyToSell = Amount;
        }

        CalculateSellFillBar();
    }

    public void DecreaseCardCount()
    {
        HowManyToSell--;

        // Never goes below 1 through these buttons.
        if(HowManyToSell < _minimum)
        {
            HowManyToSell = _minimum;
        }

        CalculateSellFillBar();
    }

    public void CalculateSellFillBar()
    {
        // For Amount 4 and HowManyToSell 3, the bar is filled to 0.75.
        FillBar.fillAmount = ((float)HowManyToSell/ (float)Amount);

        SetSellLabel();
    }

    private void SetSellLabel()
    {
        // The localized pattern receives the quantity as its first format argument.
        this.SellLabel.text = string.Format(ScriptLocalization.Get("SELL_TO_WARLAND"), HowManyToSell);
    }
}
