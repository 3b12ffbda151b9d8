/*
 * Writes "Version " followed by Application.version into the assigned label once, at Start; a
 * missing label is skipped.
 */
using UnityEngine;
using TMPro;

public class ShowVersion : MonoBehaviour {

    public TextMeshProUGUI versionLabel;

    // Use this for initialization
    void Start () {
	
        if(versionLabel != null)
        {
            versionLabel.text = string.Empty;
            versionLabel.text += "Version " + Application.version;
        }
	}
}
