/*
 * Plays a day-counter transition: on enable, the old claim day sits at x 0 and the next day waits
 * at x 800. After delayTime seconds, both labels slide left every frame until the new one reaches
 * x 0 or passes it.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DailyRewardProgress : MonoBehaviour {
	public Text oldDay;
	public Text newDay;
	bool start = false;
	public float delayTime = 1;
	public float speed = 5;

	void OnEnable()
	{
		oldDay.transform.localPosition = new Vector2(0, 0);
		newDay.transform.localPosition = new Vector2(800, 0);
		start = false;
		oldDay.text = DailyRewardManager.Instance.lastClaim.ToString();
		newDay.text = (DailyRewardManager.Instance.lastClaim + 1).ToString();
		Invoke("SetNextDay", delayTime);
	}

	void SetNextDay()
	{
		start = true;
	}

	void Update()
	{
		if (newDay.transform.localPosition.x > 0 && start)
		{
			oldDay.transform.Translate(Vector2.left * Time.deltaTime * speed);
			newDay.transform.Translate(Vector2.left * Time.deltaTime * speed);
		}
	}

	/// <summary>
	/// A press during the slide snaps both labels to their end positions; a press after the slide
	/// has finished hides this object.
	/// </summary>
	public void OpenDailyChest()
	{
		var pos = newDay.transform.localPosition;
		if (pos.x > 0)
		{
			oldDay.transform.localPosition = new Vector2(800, pos.y);
			newDay.transform.localPosition = new Vector2(0, pos.y);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
