/*
 * Fills a row of star images. The first starCount use the enabled sprite at starEnabledAlpha. The
 * rest either get the disabled sprite at starDisabledAlpha or are destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardStars : MonoBehaviour
{
    public List<UnityEngine.UI.Image> starSprites;
    public Sprite starEnabledSprite, starDisabledSprite;

    public float starEnabledAlpha = 255f;
    public float starDisabledAlpha = 0.18f;

    internal void SetStars(int starCount, int greenIndex = 7, bool showInactiveStars = true)
    {
        if (starSprites == null || starSprites.Count == 0)
            return;

        for (int i = 0; i < starSprites.Count; i++)
        {
            if (starSprites[i] == null)
                continue;
            // Example: five images, starCount 3 and showInactiveStars true give three enabled
            // white stars and two disabled ones.
            if (i < starCount)
            {
                // greenIndex counts from 1: the default 7 tints the seventh star, and only when
                // starCount reaches it.
                if (i == greenIndex - 1)
                    starSprites[i].color = Color.green;
                else
                    starSprites[i].color = Color.white;
                starSprites[i].sprite = starEnabledSprite;
                starSprites[i].color = new Color(starSprites[i].color.r, starSprites[i].color.g, starSprites[i].color.b, starEnabledAlpha);
            }
            else if (showInactiveStars)
            {
                starSprites[i].color = Color.white;
                starSprites[i].sprite = starDisabledSprite;
                starSprites[i].color = new Color(starSprites[i].color.r, starSprites[i].color.g, starSprites[i].color.b, starDisabledAlpha);
            }
            else
            {
                // The destroyed image stays in the list as a null entry, which the check above
                // skips on later calls, so a star removed this way does not come back.
                DestroyImmediate(starSprites[i].gameObject);
            }
        }
    }
}
