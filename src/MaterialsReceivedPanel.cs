/*
 * Handles a donated-materials chat entry. It appends the distinct contributor names to the
 * SoldLabel text, sends a claim for the entry's id, and on a CLAIMS reply adds the received count
 * of the parsed material to the player's profile. The message id and the material are kept in
 * fields between ClaimDonation and the ClaimSent callback, so a second claim started before the
 * first reply overwrites them.
 */
using CharacterModule;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class MaterialsReceivedPanel : MonoBehaviour {
    private static MaterialsReceivedPanel _instance;

    private string _messageId = null;
    private CharacterManager.UpgradeMaterial _material = CharacterManager.UpgradeMaterial.NONE;
    public GameObject SoldLabel;

    public static MaterialsReceivedPanel Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        // The static Instance points at whichever panel woke last.
        _instance = this;
    }

    public void SetDonationData(JSONObject dataObj)
    {
        _messageId = dataObj.GetString("_id", string.Empty);   
        //Showing donators
        if(dataObj.HasField("message") && dataObj["message"].HasField("data") && dataObj["message"]["data"].HasField("contributors"))
        {
            List<string> donatorList = new List<string>();

            for(int i = 0; i < dataObj["message"]["data"]["contributors"].Count; i++)
            {
                donatorList.Add(dataObj["message"]["data"]["contributors"][i].GetString("contributorName", string.Empty));
            }

            // A donor who contributed several times is listed once; an entry without
            // contributorName becomes an empty string.
            donatorList = donatorList.Distinct().ToList();

            for(int i = 0; i < donatorList.Count; i++)
            {
                TMPro.TextMeshProUGUI txt = SoldLabel.GetComponent<TMPro.TextMeshProUGUI>();
                // Names are appended to the label's current text, which this method never clears,
                // so repeated calls keep adding lines.
                txt.text = txt.text + "\n" + donatorList[i];                
            }
        }
    }

    /// <summary>
    /// Claims what the company donated for the player's own request (a chat entry whose
    /// message.data names the material) and lists the donors; the reply goes to ClaimSent.
    /// </summary>
    public void ClaimDonation(JSONObject dataObj)
    {
        SetDonationData(dataObj);
        // Reset before parsing, so an entry without message.data claims NONE rather than the
        // previous claim's material.
        _material = CharacterManager.UpgradeMaterial.NONE;
        if (dataObj.HasField("message") && dataObj["message"].HasField("data"))
        {
            ToolKit.TryParseEnum(ref _material, dataObj["message"]["data"].GetString("material", string.Empty));
        }
        ChatModule.ChatModuleRequests.SendMaterialDonationClaim(NetworkRequestManager.Instance, _messageId, ClaimSent);
    }

    private void ClaimSent(string data)
    {
        // Skips replies that arrive after the panel was destroyed, and empty replies.
        if(this == null || string.IsNullOrEmpty(data))
        {
            return;        
        }

        JSONObject responseJson = new JSONObject(data);
        if(responseJson && responseJson.HasField("message"))
        {
            string messageString = responseJson.GetString("message", string.Empty);
			// Only CLAIMS changes the profile; CLAIMF is only logged, and any other message is
			// ignored.
			if (messageString.Equals("CLAIMS"))
			{
				ProfileManager.Instance.AddUpgradeMaterial(_material, responseJson.GetInt("received", 0));
				Debug.Log("Claim Success " + responseJson.GetInt("received", 0));
			}else if(messageString.Equals("CLAIMF"))
			{
				Debug.Log("Claim Fail ");
			}
        }
    }

}
