/*
 * Runs a purchase confirmation dialog as a state machine. INIT resets the fields and hides the
 * dialog, CONFIRM shows the product name and price, ACTION runs the accept callback, and SUCCESS
 * or FAILED show the outcome with an OK button. Each Init overload resets through INIT, stores one
 * kind of product (squad, command or plain name) with its price, currency and callback, then
 * enters CONFIRM. The buttons drive the later transitions, and the caller reports the callback's
 * result through OnActionDone. The Layer property keeps at most one content layer visible.
 */
using CharacterModule;
using CommandModule;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class ConfirmPurchaseDialog : MonoBehaviour
{
    internal enum DialogState
    {
        INIT,
        CONFIRM,
        ACTION,
        SUCCESS,
        FAILED
    }

    /// <summary>
    /// The current state; it starts at INIT, matching a hidden dialog.
    /// </summary>
    DialogState state = DialogState.INIT;

    [Header("Dialog Buttons")]
    public Button ButtonAccept;
    public Button ButtonDecline;
    public Button ButtonOk;

    public TextMeshProUGUI ConfirmText;
    public TextMeshProUGUI FailedMessage;

    /// <summary>
    /// NONE marks an unset type, and CONFIRM picks the display name from the first one that is set.
    /// </summary>
    CharacterManager.SquadTypes squad_type = CharacterManager.SquadTypes.NONE;
    CommandManager.CommandTypes command_type = CommandManager.CommandTypes.NONE;
    double price = 0;
    string currency = "gold";
    string product_name = string.Empty;
    System.Action OnAccept = null;
    public GameObject ConfirmLayer, ActionLayer, SuccessLayer, FailedLayer;
    private GameObject _layer;

    internal void ChangeState(DialogState state)
    {
        // Leaving INIT re-enables the dialog object; when the new state is INIT again, the INIT
        // branch turns it back off.
        if (this.state == DialogState.INIT)
            this.gameObject.SetActive(true);

        this.state = state;
        switch (state)
        {
            // Any unlisted state is handled as a reset.
            default:
            case DialogState.INIT:
                Layer = null;
                OnAccept = null;
                ButtonOk.gameObject.SetActive(false);
                FailedMessage.text = I2.Loc.ScriptLocalization.Get("MoW/PURCHASE_CONFIRM_FAILED");
                squad_type = CharacterManager.SquadTypes.NONE;
                command_type = CommandManager.CommandTypes.NONE;
                product_name = string.Empty;
                this.gameObject.SetActive(false);
                break;
            case DialogState.CONFIRM:
                {
                    // A set squad type wins, then a command type, else the name passed to the
                    // string overload is kept; a squad and a command never both arrive from one
                    // Init because INIT clears both.
                    product_name = (squad_type != CharacterManager.SquadTypes.NONE)
                        ? CharacterManager.GetName(squad_type)
                        : (command_type != CommandManager.CommandTypes.NONE)
                        ? CommandManager.GetName(command_type)
                        : product_name;

                    string text = string.Format(I2.Loc.ScriptLocalization.Get("MoW/PURCHASE_CONFIRM"), product_name);
                    // The currency symbols "$" and "£" go before the number, for example "$4.99";
                    // any other currency follows it, for example "100 gold". Both forms end with a
                    // closing color tag and a question mark.
                    if (currency == "$" || currency == "£")
                        text += currency + price.ToString() + "</color>?";
                    else
                        text += price.ToString() + " " + currency + "</color>?";

                    ConfirmText.text = text;

                    Layer = ConfirmLayer;
                    break;
                }
            case DialogState.ACTION:
                Layer = ActionLayer;
                // The callback runs synchronously on entering ACTION; the dialog stays on the
                // action layer until OnActionDone is called.
                if (OnAccept != null)
                    OnAccept();

                break;
            case DialogState.SUCCESS:
                Layer = SuccessLayer;
                ButtonOk.gameObject.SetActive(true);
                break;
            case DialogState.FAILED:
                Layer = FailedLayer;
                ButtonOk.gameObject.SetActive(true);
                break;
        }
    }

    GameObject Layer
    {
        get { return _layer; }
        // Hides the previous layer before showing the new one; assigning null hides the current
        // layer and shows nothing.
        set
        {
            if (_layer != null)
                _layer.SetActive(false);
            _layer = value;
            if (_layer != null)
                _layer.SetActive(true);
        }
    }

    public void Init(System.Action OnAccept, CharacterManager.SquadTypes squad_type, double price, string currency)
    {
        // Resetting first clears a squad, command or name left from an earlier use so it cannot
        // win the name choice in CONFIRM.
        ChangeState(DialogState.INIT);

        this.squad_type = squad_type;
        this.price = price;
        this.currency = currency;
        this.OnAccept = OnAccept;

        ChangeState(DialogState.CONFIRM);
    }

    public void Init(System.Action OnAccept, CommandManager.CommandTypes command_type, double price, string currency)
    {
        ChangeState(DialogState.INIT);

        this.command_type = command_type;
        this.price = price;
        this.currency = currency;
        this.OnAccept = OnAccept;

        ChangeState(DialogState.CONFIRM);
    }

    public void Init(System.Action OnAccept, string product_name, double price, string currency)
    {
        ChangeState(DialogState.INIT);

        this.product_name = product_name;
        this.price = price;
        this.currency = currency;
        this.OnAccept = OnAccept;

        ChangeState(DialogState.CONFIRM);
    }

    public void OnAcceptClicked()
    {
        ChangeState(DialogState.ACTION);
    }

    /// <summary>
    /// Declining and pressing OK both reset and hide the dialog without running the callback.
    /// </summary>
    public void OnDeclineClicked()
    {
        ChangeState(DialogState.INIT);
    }

    public void OnOkClicked()
    {
        ChangeState(DialogState.INIT);
    }

    public void OnActionDone(bool success, string message = "")
    {
        if (success)
            ChangeState(DialogState.SUCCESS);
        else
        {
            // An empty message keeps the default localized failure text set by INIT; any other
            // message replaces it in red until the next reset.
            if (message != string.Empty)
                FailedMessage.text = "<color=red>" + message + "</color>";

            ChangeState(DialogState.FAILED);
        }
    }
}
