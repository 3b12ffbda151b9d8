/*
 * Builds and shows the daily reward track as a scrolling list of plates. Start takes the chest
 * list from DailyRewardManager, waits for it to exist and creates one plate per chest with its
 * unit and command cards. Each enable marks claimed plates, highlights the chest for the current
 * login day, rebuilds the layout and scrolls to that plate. Plates are kept in _plates in the same
 * order as the chest list, which UpdatePlates and ScrollToCurrent rely on by index.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using CharacterModule;
using CommandModule;
using PlayerCommandsModule;
using PlayerUnitsModule;

public partial class DailyRewardCreator : MonoBehaviour {

	internal JSONObject dailyRewards;

	List<RewardPlate> _plates = new List<RewardPlate>();
	public GameObject ContentPanel, RewardPlateTemplate;
	/// <summary>
	/// Plate chosen by UpdatePlates for the login day; ScrollToCurrent waits until it is set.
	/// </summary>
	private GameObject CurrentRewardPlate;
	
	void Start()
	{
		dailyRewards = DailyRewardManager.Instance.dailyChestList;
		
		StartCoroutine (Populate ());

        OnEnable();
	}

    public void Reset()
    {
        DestroyPlates();
        StartCoroutine(Populate());
    }

    void OnEnable()
    {
        StartCoroutine(ShowPlates());
    }

    IEnumerator ShowPlates()
    {
        UpdatePlates();

        // The layout is rebuilt a frame after UpdatePlates, so ScrollToCurrent reads plate heights
        // after the rebuild.
        yield return new WaitForEndOfFrame();

        LayoutRebuilder.ForceRebuildLayoutImmediate(ContentPanel.GetComponent<RectTransform>());

        yield return new WaitForEndOfFrame();

        StartCoroutine(ScrollToCurrent());
    }
	
	IEnumerator Populate()
	{
		while (dailyRewards == null) 
		{
			yield return null;
		}
		
		CreatePlates();
	}

	public void UpdatePlates ()
	{
        // Initial Setting of Plates
        var index = 0;
        foreach (var plate in _plates)
        {
            // Passed Plates
            if(plate.Day <= DailyRewardManager.Instance.lastClaim)
            {
                plate.Disabled = true;
            }
            else
            {
                plate.Disabled = false;
            }

            // Claimed Plates
            if(plate.Day <= DailyRewardManager.Instance.lastClaim)
            {
                plate.Claimed = true;
            }
            else
            {
                plate.Claimed = false;
            }

            // Before today's claim, the highlighted day is the one after lastClaim; once today is
            // claimed, it is today. For example, lastClaim 3 and day 5 give 4, which GetChestIndex
            // maps to index 2 (day 3) for chest days 1, 2, 3, 5, 7.
            var loginDay = DailyRewardManager.Instance.day == DailyRewardManager.Instance.lastClaim ? DailyRewardManager.Instance.day : DailyRewardManager.Instance.lastClaim + 1;
            if (index == GetChestIndex(loginDay))
            {
                plate.Highlight = true;
                CurrentRewardPlate = plate.gameObject;
                // The highlighted plate stays enabled even when its day is already claimed.
                plate.Disabled = false;
            }
            else
            {
                plate.Highlight = false;
            }

            index++;
        }

    }
	
	void CreatePlates ()
	{
		for (var i = 0; i < dailyRewards.Count; i++) 
		{
			GameObject plate = Instantiate (RewardPlateTemplate, ContentPanel.transform) as GameObject;
			RewardPlate rewardPlate = plate.GetComponent<RewardPlate> ();
            rewardPlate.Day = GetDay(i);
			plate.name = "Reward plate - Day " + GetDay(i).ToString();
			
			for (int k = 0; k < GetUnitCount(i); k++)
			{
				// Entries without an id read as "NONE" and are skipped. Any other id is parsed
				// case-insensitively as an enum name, and Enum.Parse throws for a name that does
				// not exist.
				JSONObject unit = dailyRewards[i]["units"][k];
				string id = unit.GetString ("id", "NONE");
				if (id == "NONE") {
					continue;
				}
				
				CharacterManager.SquadTypes squadType;
				squadType = (CharacterManager.SquadTypes)System.Enum.Parse(typeof(CharacterManager.SquadTypes), id, true);
				Sprite sprite = PlayerUnitsManager.GetCardSprite (squadType);
				int rank = CharacterManager.GetRank (squadType);
				
				rewardPlate.AddUnit (sprite, rank);
			}
			
			for (int j = 0; j < GetCommandCount(i); j++)
			{
				JSONObject command = dailyRewards[i]["commands"][j];
				string id = command.GetString ("id", "NONE");
				if (id == "NONE") {
					continue;
				}

				CommandManager.CommandTypes commandType;
				commandType = (CommandManager.CommandTypes)System.Enum.Parse(typeof(CommandManager.CommandTypes), id, true);
				Sprite sprite = PlayerCommandsManager.GetCardSprite (commandType);
				int rank = CommandManager.GetRank (commandType);
			
				rewardPlate.AddCommand(sprite, rank);
			}
			
			rewardPlate.index = i;
			plate.SetActive (true);
			
			_plates.Add (rewardPlate);
		}

        UpdatePlates();
	}

    void DestroyPlates()
    {
        foreach(Transform go in ContentPanel.transform)
        {
            // Only active children are destroyed, so inactive children of the panel stay. Plates
            // are activated on creation and are therefore removed.
            if(go.gameObject.activeSelf)
                Destroy(go.gameObject);
        }

        _plates.Clear();
    }
	
	int GetDay (int index)
	{
        return dailyRewards[index].GetInt("day", 0);
	}
	
	int GetUnitCount (int chestIndex)
	{
		if (dailyRewards[chestIndex].HasField ("units")) 
		{
			return dailyRewards[chestIndex]["units"].Count;
		} 
		else 
		{
			return 0;
		}
	}
	
	int GetCommandCount (int chestIndex)
	{
		if (dailyRewards[chestIndex].HasField ("commands")) 
		{
			return dailyRewards[chestIndex]["commands"].Count;
		} 
		else 
		{
			return 0;
		}
	}

    IEnumerator ScrollToCurrent()
    {
        while(!CurrentRewardPlate)
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();

        var scroller = ContentPanel.transform.parent.GetComponent<ScrollRect>();
        var rect = CurrentRewardPlate.GetComponent<RectTransform>();
                    
        scroller.gameObject.SetActive(true);

        // Sums the heights of the plates before the current one, counting one fewer than its
        // sibling index. Sibling index 4 adds plates 0 to 2, while index 0 or 1 adds none and
        // leaves the list at the top.
        var scrollOffset = rect.transform.GetSiblingIndex() - 1;
        var totalHeight = 0f;
        for (int i = 0; i < scrollOffset; i++)
        {
            totalHeight += _plates[i].GetComponent<RectTransform>().sizeDelta.y;
        }
        ContentPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, totalHeight);
    }

    /// <summary>
    /// Returns the index of the chest for the given day, or of the last chest with an earlier day,
    /// assuming days ascend. With days 1, 2, 3, 5, 7: day 4 gives 2, day 9 gives 4, day 0 gives -1,
    /// and a null list gives -1.
    /// </summary>
    internal int GetChestIndex(int day)
    {
        var previousIndex = -1;

        if(dailyRewards != null)
        {
            for(var i = 0; i < dailyRewards.Count; i ++)
            {
                var planeDay = dailyRewards[i].GetInt("day", 0);

                // Latest or Current
                if(planeDay == day)
                {
                    return i;
                }

                // Next 
                if(planeDay > day)
                {
                    return previousIndex;
                }

                previousIndex = i;
            }
        }

        return previousIndex;
    }
}
