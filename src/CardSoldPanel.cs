/*
 * Shows the result panel after a card is sold to HQ: a localized sold line with amount and name,
 * the material gained, the card art, and a unit-style or command-style frame tinted by rank.
 * SetInfo and SetCommandInfo fill the same labels and differ only in which edge and bevel pair is
 * shown and which background sprite is used. SetVFXInfo enables one of three particle effects on
 * the shared SellAllDuplicates instance according to the material. Close returns to the army panel
 * and starts that instance's attractor effect.
 */
using CharacterModule;
using UnityEngine;
using UnityEngine.UI;
using TMPro;	// TextMesh Pro namespace
using I2.Loc;

/// <summary>
/// Behaviour for CardSoldPanel.
/// </summary>
public class CardSoldPanel : MonoBehaviour 
{
	public TextMeshProUGUI soldLabel;
	public Image materialReceivedImage;
	public TextMeshProUGUI materialCountLabel;
	public Image unitImage;

	public Image unitBackground;

	public Sprite unitTypeBackground;
	public Sprite commandTypeBackground;

    [Header("Card Edges")]
	public Image unitCardEdge;
	public Image commandCardEdge;
    //Bevel
    public Image UnitCardBevel;
    public Image CommandCardBevel;

	void OnEnable()
	{
		tapTimer = 0;
	}

	private float tapTimer = 0;
	private float timeToEnableTap = 1.5f;
	 
	public void SetVFXInfo (CharacterManager.UpgradeMaterial upgradeMat)
	{
		// For each of the three known materials, the other two effects are disabled and the chosen
		// one is capped at 12 particles. MainModule is a struct that writes through to its
		// particle system, so setting maxParticles on the local copy takes effect. Any other
		// material value leaves the effects unchanged.
		switch (upgradeMat)
		{
		case CharacterManager.UpgradeMaterial.INFRANTRY:
			SellAllDuplicates.instance.IntelVFX.SetActive (false);
			SellAllDuplicates.instance.MunitionVFX.SetActive (true);
			SellAllDuplicates.instance.BluePrintsVFX.SetActive (false);
			ParticleSystem.MainModule munitionsMain = SellAllDuplicates.instance.MunitionVFX.GetComponent<ParticleSystem> ().main;
			munitionsMain.maxParticles = 12;
			break;
		case CharacterManager.UpgradeMaterial.VEHICLE:
			SellAllDuplicates.instance.IntelVFX.SetActive (false);
			SellAllDuplicates.instance.MunitionVFX.SetActive (false);
			SellAllDuplicates.instance.BluePrintsVFX.SetActive (true);
			ParticleSystem.MainModule blueprintsMain = SellAllDuplicates.instance.BluePrintsVFX.GetComponent<ParticleSystem> ().main;
			blueprintsMain.maxParticles = 12;
			break;
		case CharacterManager.UpgradeMaterial.COMMAND:
			SellAllDuplicates.instance.IntelVFX.SetActive (true);
			SellAllDuplicates.instance.MunitionVFX.SetActive (false);
			SellAllDuplicates.instance.BluePrintsVFX.SetActive (false);
			ParticleSystem.MainModule intelMain = SellAllDuplicates.instance.IntelVFX.GetComponent<ParticleSystem> ().main;
			intelMain.maxParticles = 12;
			break;
		}
	}

	public void SetInfo(int rank, string name, int amount, 
		CharacterManager.UpgradeMaterial materialType, int materialAmount, Sprite charImage)
	{
        // Edge visibility is switched before tinting. Only unitCardEdge is coloured here, so the
        // hidden command edge keeps whatever colour it had.
        ShowUnitCardEdge();

		unitBackground.sprite = unitTypeBackground;

        unitCardEdge.color = ColorManager.Instance.GetRankColor(rank);

        // The localized MoW/SOLD_TO_HQ string is formatted with the amount as argument 0 and the
        // card name as argument 1.
        soldLabel.text = string.Format(ScriptLocalization.Get("MoW/SOLD_TO_HQ"), amount, name);
        // A materialAmount of 30 displays as +30.
        materialCountLabel.text = "+" + materialAmount;
		unitImage.sprite = charImage;
		materialReceivedImage.sprite = CharacterManager.GetUpgradeMaterialSprite(materialType);
	}

    public void SetCommandInfo(int rank, string name, int amount,
		CharacterManager.UpgradeMaterial materialType, int materialAmount, Sprite charImage)
	{
        ShowCommandCardEdge();

		// The same unitBackground image is reused and given the command background sprite. Only
		// commandCardEdge receives the rank colour.
		unitBackground.sprite = commandTypeBackground;
        commandCardEdge.color = ColorManager.Instance.GetRankColor(rank);

        soldLabel.text = string.Format(ScriptLocalization.Get("MoW/SOLD_TO_HQ"), amount, name);
        materialCountLabel.text = "+" + materialAmount;
		unitImage.sprite = charImage;
		materialReceivedImage.sprite = CharacterManager.GetUpgradeMaterialSprite(materialType);
	}

	private int _munition;
	private int _intel;
	private int _blueprints;

	public void Close()
	{
		// The panel changes first. The attractor is then started only if the shared instance has a
		// trigger script.
		GUIManager.instance.ChangeTo(GUIManager.Panel.ArmyPanel);

		if (SellAllDuplicates.instance.VfxTriggerScript != null)
		{
			SellAllDuplicates.instance.VfxTriggerScript.OnStartAttractorInTime ();
		}
	}
    
    /// <summary>
    /// Leaves exactly the unit edge and bevel visible and hides the command pair. Any reference
    /// left unassigned is skipped.
    /// </summary>
    private void ShowUnitCardEdge()
    {
        if (unitCardEdge != null)
        {
            unitCardEdge.gameObject.SetActive(true);
        }
        if (UnitCardBevel != null)
        {
            UnitCardBevel.gameObject.SetActive(true);
        }
        if (commandCardEdge != null)
        {
            commandCardEdge.gameObject.SetActive(false);
        }
        if (CommandCardBevel != null)
        {
            CommandCardBevel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Mirror of ShowUnitCardEdge: only the command edge and bevel stay visible.
    /// </summary>
    private void ShowCommandCardEdge()
    {
        if (unitCardEdge != null)
        {
            unitCardEdge.gameObject.SetActive(false);
        }
        if (UnitCardBevel != null)
        {
            UnitCardBevel.gameObject.SetActive(false);
        }
        if (commandCardEdge != null)
        {
            commandCardEdge.gameObject.SetActive(true);
        }
        if (CommandCardBevel != null)
        {
            CommandCardBevel.gameObject.SetActive(true);
        }
    }
}
