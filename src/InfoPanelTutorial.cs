/*
 * Pages through info panels: one panel is active at a time, the matching indicator ball is opaque
 * while the others drop to 0.1 alpha, and each page shown sends an analytics tutorial step.
 * OnEnable restarts at the first page, OnClickNext moves forward one page, and OnTakeMeThere hands
 * control back by advancing the current tutorial.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class InfoPanelTutorial : MonoBehaviour
{
    private int _step;
    public List<Image> Balls;
    public List<GameObject> Panels;

    public InfoPanelTutorial()
    {
        Panels = new List<GameObject>();
        Balls = new List<Image>();
    }

    void OnEnable()
    {
        foreach (var panel in Panels)
        {
            panel.SetActive(false);
        }
        // Panels must hold at least one entry for the first page.
        Panels[0].SetActive(true);
        _step = 0;

        for (int i = 0; i < Balls.Count; i++)
        {
            var defaultBallColor = Color.white;
            Balls[i].color = i == _step ? defaultBallColor : new Color(defaultBallColor.r, defaultBallColor.g, defaultBallColor.b, 0.1f);
        }

        SendTutorialEvent();
    }

    private void SendTutorialEvent()
    {
        // _step is zero-based while the label is one-based: step 0 sends "Info 1 passed".
        var action = string.Format("Info {0} passed", _step + 1);
        AnalyticsEventSender.SendTutorialStepEvent(action, (int)eTutorialSteps.Info_screen, _step);
    }

    public void OnClickNext()
    {
        _step++;
        foreach (var panel in Panels)
        {
            panel.SetActive(false);
        }
        // Panels needs an entry for every page reached by clicking.
        Panels[_step].SetActive(true);

        for (int i = 0; i < Balls.Count; i++)
        {
            var defaultBallColor = Color.white;
            Balls[i].color = i == _step ? defaultBallColor : new Color(defaultBallColor.r, defaultBallColor.g, defaultBallColor.b, 0.1f);
        }

        SendTutorialEvent();
    }

    public void OnTakeMeThere()
    {
        TutorialManager.Instance.AdvanceCurrentTutorial();
    }
}
