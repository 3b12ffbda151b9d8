/*
 * Shows the popup for one finished daily operation and reports the completion to the server.
 * SetCompletedOperation fills the labels. OnEnable turns the layers on and starts
 * DoCompletedAnimation, which waits until an operation is set, fills the bar, then shows the
 * completed text and tapToContinue. TapToContinueClicked hides the popup, posts the operation id,
 * adds the returned reward to ProfileManager and returns to the main menu. OnDisable clears the
 * operation, so HasTargetOperation then reports false.
 */
using System.Collections;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class DailyOperationCompleted : MonoBehaviour
{
    public Slider progressBar;
    public TextMeshProUGUI progressBarLabel;
    public TextMeshProUGUI rewardLabel;
    public Image rewardIcon;
    public TextMeshProUGUI operationNameLabel;
    public TextMeshProUGUI operationDescLabel;
    
    protected DailyOperation completedOperation;
    public GameObject progressBarLayer, rewardLayer, tapToContinue;

    public void SetCompletedOperation(DailyOperation op)
    {
        completedOperation = op;
        operationDescLabel.text = completedOperation.description;
        // The += appends the localized suffix to the operation object's own name and the label
        // gets the result; passing the same operation again appends the suffix a second time.
        operationNameLabel.text = completedOperation.name += " " + ScriptLocalization.Get("MoW/COMPLETED");
    }

    private void OnEnable()
    {
        ToolKit.SetActive(progressBarLayer, true);
        ToolKit.SetActive(rewardLayer, true);
        // Unity stops this coroutine when the object is disabled, and enabling it again starts the
        // animation over.
        StartCoroutine(DoCompletedAnimation());
    }

    public bool HasTargetOperation()
    {
        return completedOperation != null;
    }

    private void OnDisable()
    {
        completedOperation = null;
    }

    private IEnumerator DoCompletedAnimation()
    {
        while (true)
        {
            // Enabling before SetCompletedOperation is allowed: the coroutine waits frame by frame
            // until an operation arrives.
            if (completedOperation == null)
            {
                yield return null;
                continue;
            }

            float animDuration = 0.75f;

            float animSpeed = 1f / animDuration;

            if (rewardIcon != null)
            {
                rewardIcon.sprite = SpriteManager.Instance.GetRewardSprite(completedOperation.rewardType);
            }

            if (rewardLabel != null)
            {
                rewardLabel.text = string.Format("+{0}", completedOperation.rewardAmount);
            }

            float progress = 0.0f;
            int targetValue = completedOperation.targetProgress;
            int animValue = 0;

            while (progress < 1f)
            {
                // Each frame adds deltaTime times 0.75, so the bar fills in about 1.33 seconds (1
                // / 0.75); at 60 fps that is about 0.0125 per frame.
                progress += Mathf.Min(Time.deltaTime * animDuration, 1f);

                if (progressBar != null)
                {
                    progressBar.value = progress;
                }

                animValue = Mathf.RoundToInt(targetValue * progress);

                if (progressBarLabel != null)
                {
                    progressBarLabel.text = targetValue + "/" + targetValue;
                }


                yield return null;
            }

            ToolKit.SetActive(rewardLayer, true);

            if (progressBarLabel != null)
            {
                progressBarLabel.text = ScriptLocalization.Get("MoW/COMPLETED");
            }

            ToolKit.SetActive(tapToContinue, true);

            // The outer loop exists only for the waiting phase; after one animation the coroutine
            // ends.
            yield break;
        }
    }

    public virtual void TapToContinueClicked()
    {
        GetComponent<Animator>().SetTrigger("HideDailyOperation");

        JSONObject didCompleteJSON = new JSONObject();
        // The request body is {"bundle": {"operationId": id}}.
        didCompleteJSON.AddField("operationId", completedOperation.id);

        JSONObject bundle = new JSONObject();
        bundle.AddField("bundle", didCompleteJSON);

        NetworkRequestManager.Instance.Request("/player/completeDailyOperation/" + ProfileManager.m_PlayerId, bundle, null, (reply) =>
        {
            JSONObject res = new JSONObject(reply);

            // A reply without didComplete counts as false, so no reward is added, but the menu
            // still changes.
            var didComplete = res.GetBool("didComplete", false);
            if (didComplete)
            {
                var reward = res.GetInt("reward", 0);
                var rewardType = res.GetString("reward_type", string.Empty);
                // Upper-casing makes the match case-insensitive; reward types other than the three
                // below add nothing.
                rewardType = rewardType.ToUpper();

                if (rewardType.CompareTo("GOLD") == 0)
                {
                    ProfileManager.m_PlayerGold += reward;
                }
                else if (rewardType.CompareTo("GOLDEN_KEYS") == 0) 
                {
                    ProfileManager.m_PlayerGoldenKeys += reward;
                }
                else if (rewardType.CompareTo("SILVER_KEYS") == 0)
                {
                    ProfileManager.m_PlayerSilverKeys += reward;
                }
                
                SocialManager.Instance.SendTellevikAction(Tellevik.ACTION.DAILY_OPERATION_COMPLETED);
            }
            
            // Runs whether or not the server confirmed completion.
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
        });
    }
}
