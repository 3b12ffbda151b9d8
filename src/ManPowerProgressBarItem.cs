/*
 * One segment of the manpower bar: a whole unit shows only the solid fill, while a fraction shows
 * only the translucent alphaFill at that amount.
 */
using UnityEngine;
using UnityEngine.UI;

public class ManPowerProgressBarItem : MonoBehaviour
{
    public Image background;
    public Image alphaFill;
    public Image fill;

    public void SetFillAmount(float amount)
    {
        if (amount >= 1.0f)
        {
            if (alphaFill)
                alphaFill.fillAmount = 0f;
            if (fill)
                fill.fillAmount = 1.0f;
        }
        else
        {
            if (alphaFill)
                alphaFill.fillAmount = amount;
            if (fill)
                fill.fillAmount = 0f;
        }
    }

    public Color color
    {
        get
        {
            // Returns white when no fill Image is assigned, so callers always have a colour to
            // Lerp from.
            if (!fill)
            {
                return Color.white;
            }

            return fill.color;
        }
        set
        {
            if (fill)
            {
                fill.color = value;
            }
        }
    }
}
