/*
 * Shows one titled progress entry with a slider and a count label. SetVisuals fills the text, and
 * the public fields hold the values. StartProgress writes the label at once, then animates the bar
 * from PreviousValue up to Progress after a one-second wait.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class DOProgress : MonoBehaviour
{
    public TextMeshProUGUI TitleLabel;
    public TextMeshProUGUI DescriptionLabel;

    public Slider FillBar;
    public TextMeshProUGUI ProgressLabel;
    
    public float PreviousValue;
    public float Progress;
    public int RawProgress;
    public int TargetProgress;
    public bool Completed;
    
	public void SetVisuals(string title, string desc) {
        if(TitleLabel) {
            TitleLabel.text = title;
        }

        if(DescriptionLabel) {
            DescriptionLabel.text = desc;
        }
    }

    public void StartProgress() {
        StartCoroutine(FillProgressBar());

        if (Completed) {
            ProgressLabel.text = I2.Loc.ScriptLocalization.Get("MoW/COMPLETED");
        }
        else {
            ProgressLabel.text = RawProgress.ToString() + "/" + TargetProgress.ToString();
        }
    }

    IEnumerator FillProgressBar() {
        // Delay before fill starts
        yield return new WaitForSeconds(1);

        FillBar.value = 0;
        // The bar advances half a unit per second, so going from 0 to 1 takes about two seconds.
        // If PreviousValue already meets Progress, the loop is skipped and the bar jumps straight
        // to Progress.
        while(PreviousValue < Progress) {
            FillBar.value = PreviousValue;
            PreviousValue += Time.deltaTime / 2;
            yield return null;
        }
        FillBar.value = Progress;
        PreviousValue = Progress;
    }
}
