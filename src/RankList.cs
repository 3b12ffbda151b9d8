/*
 * Builds the scrolling list of medal rank insignias grouped by division, places a localized
 * divider above each division, and scrolls to the player's current rank. OnEnable starts the
 * OnStart coroutine unless one is already running. OnDisable returns every insignia to
 * SpriteManager, destroys the dividers and clears both collections, so each enable rebuilds the
 * list from GameConfig. Insignias holds the sprites added during the current build, in display
 * order.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RankList : BaseWindow {

    public VerticalLayoutGroup gridContent;

    public TextMeshProUGUI medalRankLabel;

    public ScrollRect scrollView;

    public List<InsigniaSprite> Insignias;

    #region private fielfs

    private bool isOnStartRunning = false;
    public GameObject dividerPrefab;
    /// <summary>
    /// Dividers are keyed by division name, created once per build and destroyed in OnDisable.
    /// </summary>
    private Dictionary<string, GameObject> dividerPool;

    #endregion

    #region unity callbacks

    /// <summary>
    /// The collections are created here so that OnDisable can clear them even if OnStart never ran.
    /// </summary>
    public RankList() {
        dividerPool = new Dictionary<string, GameObject>();

        Insignias = new List<InsigniaSprite>();
    }

    #endregion

    #region coroutine

    IEnumerator OnStart() {
        isOnStartRunning = true;
        Dictionary<string, List<GameConfig.MedalRank>> medalRankDictionary = GameConfig.GetMedalRankFullList();
        if (medalRankLabel != null) {
            medalRankLabel.text = ProfileManager.m_PlayerMedals.ToString();
        }

        InsigniaSprite sprite = null;

        int counter = 0;

        float divDeficits = 0f;

        float atDeficits = 0f;

        int rankLevel = 0;

        bool reviewedPlayersRank = false;

        foreach (KeyValuePair<string, List<GameConfig.MedalRank>> kvp in medalRankDictionary) {
            if (!dividerPool.ContainsKey(kvp.Key)) {
                dividerPool.Add(kvp.Key, Instantiate(dividerPrefab, gridContent.transform));
            }
            Transform child = null;

            child = dividerPool[kvp.Key].transform;
            // Z and scale are reset after parenting so the entry lies flat in the layout at unit
            // size.
            child.localPosition = new Vector3(child.localPosition.x, child.localPosition.y, 0);
            child.localScale = Vector3.one;

            // rankLevel still holds the last rank of the previous division (0 for the first), so
            // each divider adds 150 to atDeficits when it comes before the player's current rank
            // and to divDeficits otherwise.
            if (rankLevel < ProfileManager.m_CurrentMedalRank) {
                atDeficits += 150f;

            }
            else {
                divDeficits += 150f;
            }

            dividerPool[kvp.Key].SetActive(true);
            {
                //show the name of the division
                Transform dividerTransform = dividerPool[kvp.Key].transform.FindChildByName("ClassDividerLabel");
                dividerTransform.GetComponent<TextMeshProUGUI>().text = ScriptLocalization.Get("MoW/" + kvp.Key + "CLASS");
            }

            for (int i = 0; i < kvp.Value.Count; i++) {
                // rankLevel is updated even when the sprite turns out to be missing, so the next
                // division's divider check still uses this rank.
                rankLevel = kvp.Value[i].rankLevel;
                sprite = SpriteManager.Instance.GetRankSpriteObject(kvp.Value[i].rankLevel);
                if (sprite == null) {
                    Debug.Log("Null Insignia at level " + kvp.Value[i].rankLevel);
                    // A missing sprite is skipped without being added or counted, so counter
                    // always equals Insignias.Count.
                    continue;
                }
                sprite.transform.SetParent(gridContent.transform);
                // The prize is hidden for the current rank and for every rank at or below the last
                // earned one: with last earned 4 and current 5, ranks 1 to 5 hide it and ranks 6
                // onward show it.
                bool showItem = !(kvp.Value[i].rankLevel == ProfileManager.m_CurrentMedalRank ||
                    kvp.Value[i].rankLevel <= ProfileManager.m_LastEarnedMedalRank);
                sprite.ShowPrize(showItem);
                sprite.ShowOverLays();
                sprite.HasEnoughMedals(ProfileManager.m_PlayerMedals >= kvp.Value[i].requirement);

                // This runs once, when the first sprite not flagged as the player's rank turns on
                // the marker of the insignia added just before it.
                if (!sprite.isMyRank && !reviewedPlayersRank) {
                    Insignias[counter - 1].IsMyRankSprite.SetActive(true);
                    reviewedPlayersRank = true;
                }

                // Ranks below the current one are faded to 0.125 alpha.
                sprite.SetAlpha(kvp.Value[i].rankLevel < ProfileManager.m_CurrentMedalRank ? 0.125f : 1);

                sprite.transform.localScale = Vector3.one;

                Vector3 pos = sprite.transform.localPosition;
                sprite.transform.localPosition = new Vector3(pos.x, pos.y, 0);

                Insignias.Add(sprite);
                ++counter;

            }
        }

        // Waiting one frame lets the layout group size gridContent before that size is copied to
        // its parent.
        yield return null;

        RectTransform rectTrans = gridContent.GetComponent<RectTransform>();

        RectTransform scrollRectTrans = gridContent.transform.parent.GetComponent<RectTransform>();

        scrollRectTrans.sizeDelta = rectTrans.sizeDelta;

        float deficitStep1 = (635 * ProfileManager.m_CurrentMedalRank) + atDeficits;

        float deficitStep2 = (635 * counter) + (divDeficits);

        // This is the fraction of the list that lies above the current rank. With current rank 3,
        // 10 insignias, atDeficits 150 and divDeficits 300, it is 2055 / 6650, about 0.31.
        float percentageOffset = deficitStep1 / deficitStep2;

        // A ScrollRect vertical normalized position of 1 is the top, so the fraction is subtracted
        // from 1; 0.31 gives about 0.69.
        scrollView.verticalNormalizedPosition = 1f - percentageOffset;

        isOnStartRunning = false;

    }
    #endregion

    #region public methods
    public override void SendBackButtonClick() {
        if (GUIManager.instance != null) {
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
        }
    }
    #endregion

    #region unity callbacks

    private void OnEnable() {
        if (isOnStartRunning == false) {
            StartCoroutine(OnStart());
        }
    }

    private void OnDisable() {
        // Disabling the GameObject stops its coroutines, so the flag is cleared here to let the
        // next OnEnable start OnStart again.
        isOnStartRunning = false;

        Dictionary<string, List<GameConfig.MedalRank>> medalRankDictionary = GameConfig.GetMedalRankFullList();

        foreach (KeyValuePair<string, List<GameConfig.MedalRank>> kvp in medalRankDictionary) {
            for (int i = 0; i < kvp.Value.Count; i++) {
                if (SpriteManager.Instance == null) {
                    continue;
                }
                if (kvp.Value[i] == null) {
                    continue;
                }
                // Every rank level in the config is returned, including any whose sprite was
                // missing during OnStart.
                SpriteManager.Instance.ReturnInsigniaSprite(kvp.Value[i].rankLevel);
            }
        }

        foreach (KeyValuePair<string, GameObject> k in dividerPool) {
            GameObject.Destroy(k.Value);
        }
        dividerPool.Clear();
        Insignias.Clear();
    }

    #endregion
}
