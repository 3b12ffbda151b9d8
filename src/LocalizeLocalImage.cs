/*
 * On enable, shows the sprite whose code equals the current language code, or the backup entry's
 * sprite if none matches, in the target Image.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

[System.Serializable]
public class LangImages {
    public string countrycode;
    public Sprite sprite;
}

public class LocalizeLocalImage : MonoBehaviour {

    public Image targetImage;
    public LangImages[] LanguageImages;
    public LangImages BackupImage;

    void OnEnable() {
        LangImages LIMG = null;
        // There is no break, so with duplicate codes the last matching entry wins.
        foreach (LangImages LL in LanguageImages) {
            if (LocalizationManager.CurrentLanguageCode == LL.countrycode) {
                LIMG = LL;
            }
        }
        if (LIMG == null) {
            LIMG = BackupImage;
        }
        if (LIMG != null && targetImage != null) {
            targetImage.sprite = LIMG.sprite;
        }
    }
}
