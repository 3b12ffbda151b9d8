/*
 * One reward plate in a list of reward plates. The Highlight, Disabled, Claimed and Day setters
 * each store the value and update their UI at once: the text color, a mask object, or the
 * localized day label. Start hides the unit and command templates. AddUnit and AddCommand clone
 * those templates under UnitPanel and fill in the card's icon and rarity edge.
 */
using UnityEngine;
using TMPro;
using I2.Loc;


public partial class RewardPlate : MonoBehaviour
{
    public TextMeshProUGUI DayText;
    public Color TextHighlight;
    public Color TextNormal;
    
    private bool _highlighted;
	private bool _disabled;
    private bool _claimed = false;
    private int _day;
    internal int index;
    public GameObject DisabledMask, OpenedMask, CommandTemplate, UnitTemplate, UnitPanel;

    public bool Highlight
    {
        set
        {
            _highlighted = value;

			// Switches the day text between two colors set in the inspector.
			DayText.color =  _highlighted ? TextHighlight : TextNormal;
        }
        get
        {
            return _highlighted;
        }
    }

	public bool Disabled
	{
		set
		{
			_disabled = value;

			// The disabled and opened masks are plain objects that are switched on while their
			// flag is true.
			DisabledMask.SetActive (_disabled);
		}
		get
		{
			return _disabled;
		}
	}

    public bool Claimed
    {
        set 
        {
            _claimed = value;
			OpenedMask.SetActive (_claimed);
		}
        get
        {
            return _claimed;
        }
    }

    public int Day
    {
        set
        {
            _day = value;
            // The localized pattern receives the day number as its first format argument.
            DayText.text = string.Format(ScriptLocalization.Get("DAY_PARM1"), _day);
        }
        get
        {
            return _day;
        }
    }

    void Start()
    {
        // Hides the templates themselves. Cards are created only as clones of them.
        CommandTemplate.SetActive(false);
        UnitTemplate.SetActive(false);
    }

    public void AddUnit(Sprite unit_sprite, int rarity)
    {
        // The clone is parented under UnitPanel. A clone without a CardTemplate is left unfilled.
        GameObject go = UnityEngine.Object.Instantiate(UnitTemplate, UnitPanel.transform);
        CardTemplate ct = go.GetComponent<CardTemplate>();
        if (ct != null) {
            ct.Icon.sprite = unit_sprite;
            ct.ShowRankEdge (rarity);
        }
    }

    public void AddCommand(Sprite command_sprite, int rarity)
    {
        // Command cards also go under UnitPanel, beside the unit cards.
        GameObject go = UnityEngine.Object.Instantiate(CommandTemplate, UnitPanel.transform);
        CardTemplate ct = go.GetComponent<CardTemplate>();
        if (ct != null) {
            ct.Icon.sprite = command_sprite;
            ct.ShowRankEdge (rarity);
        }
    }
}
