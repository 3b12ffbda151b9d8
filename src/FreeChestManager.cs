/*
 * Keeps a stack of free chests that refills by one chest per fixed interval, up to a maximum, with
 * all state held in static fields. Two inputs must both arrive, in either order: the interval and
 * cap from InitChestInterval (fed by LoadFromGameConfig once configs load) and the last-claim time
 * and stack count from InitChestStatus. Until both flags are set, RefreshNextChestReceiveTime does
 * nothing. After that, it adds a chest for each interval that has passed, and it runs after each
 * init, after each opening and every 5 seconds from a coroutine. onChestUpdated lets listeners
 * redraw after changes.
 */
using UnityEngine;
using System.Collections;

public class FreeChestManager : MonoBehaviour
{
	public static FreeChestManager instance;
	
	internal static System.DateTime nextChestReceiveTime;
	private static System.DateTime lastChestReceivedTime;
	internal static System.TimeSpan chestReceiveInterval;
	internal static int currentChestAmount;
	private static int maxChestAmount;

	internal static bool intervalInited 		= false;
	internal static bool chestStatusInited 		= false;
	internal static bool initToDefault			= false;
	
	internal static System.Action onChestUpdated;

	
	#region Public Interface
	internal static void InitChestInterval(System.TimeSpan chestInterval, int maxAmount)
	{
		maxChestAmount           = maxAmount;
		chestReceiveInterval     = chestInterval;
		
		// Status arrived first, so InitChestStatus skipped clamping and scheduling; do it now with
		// the same extra 30 seconds.
		if(chestStatusInited && !intervalInited)
		{
			currentChestAmount = Mathf.Min(maxChestAmount, currentChestAmount);
			nextChestReceiveTime = lastChestReceivedTime + chestReceiveInterval + new System.TimeSpan(0, 0, 30);
		}
		intervalInited = true;
		
		if(initToDefault)
		{
			InitToDefault();
		}
		RefreshNextChestReceiveTime();
	}
	
	internal static void InitToDefault()
	{
		// Runs at most once, and only after the cap is known, seeding a last claim 30 seconds
		// ahead and one chest (zero when the cap is 0).
		if(!intervalInited || !initToDefault)
		{
			return;
		}
		initToDefault = false;
		InitChestStatus(System.DateTime.UtcNow + new System.TimeSpan(0, 0, 30), Mathf.Min(1, maxChestAmount));
	}
	
	internal static void InitChestStatus(System.DateTime lastClick, int chestsInStack)
	{
		lastChestReceivedTime = lastClick;
		currentChestAmount = chestsInStack;
		if(intervalInited)
		{
			currentChestAmount = Mathf.Min(maxChestAmount, currentChestAmount);
			nextChestReceiveTime = lastChestReceivedTime + chestReceiveInterval + new System.TimeSpan(0, 0, 30);
		}
		
		chestStatusInited = true;
		RefreshNextChestReceiveTime();
		
		if(onChestUpdated != null)
		{
			onChestUpdated();
		}
	}
	
	private static void RefreshNextChestReceiveTime()
	{
		if(!intervalInited || !chestStatusInited)
		{
			return;
		}
		
		if(currentChestAmount < maxChestAmount)
		{
			// Catches up on missed intervals. Example: cap 3, amount 1, interval 2h, next time 5h
			// ago; the pass ends at amount 2 with next 3h ago, then at amount 3 with next 1h ago,
			// and stops at the cap.
			while(nextChestReceiveTime < System.DateTime.UtcNow && currentChestAmount < maxChestAmount)
			{
				currentChestAmount ++;
				nextChestReceiveTime += chestReceiveInterval;
			}
		}
		else
		{
			// A full stack pins the next time to now, so no countdown shows until ChestOpened
			// restarts it.
			nextChestReceiveTime = System.DateTime.UtcNow;
		}
		
		if(onChestUpdated != null)
		{
			onChestUpdated();
		}
	}
	
	internal static System.TimeSpan GetChestNotificationSchedule()
	{
		if(!intervalInited || !chestStatusInited || currentChestAmount >= maxChestAmount)
		{
			return System.TimeSpan.Zero;
		}
		
		// Time until the stack is full. Example: amount 1, cap 3, next chest in 10 min, interval
		// 2h gives 10 min plus one extra interval, 2h10m; zero if the next time has already
		// passed.
		System.TimeSpan totalWaitTime = System.TimeSpan.Zero;
		if(nextChestReceiveTime > System.DateTime.UtcNow)
		{
			totalWaitTime = nextChestReceiveTime - System.DateTime.UtcNow;
			for(int i = 0; i < maxChestAmount - currentChestAmount - 1; i ++)
			{
				totalWaitTime += chestReceiveInterval;
			}
		}
		
		return totalWaitTime;
	}
	
	internal static void ChestOpened()
	{
		lastChestReceivedTime = System.DateTime.UtcNow;
		// Opening restarts the timer from now, dropping progress toward the next chest; the count
		// is clamped at zero.
		nextChestReceiveTime = lastChestReceivedTime + chestReceiveInterval;
		currentChestAmount --;
		if(currentChestAmount < 0)
		{
			currentChestAmount = 0;
		}
		
		RefreshNextChestReceiveTime();
	}
	
	#endregion
	
	
	#region Unity delegates
	
	void Start() 
	{
		if(instance == null)
		{
			instance = this;
		}
		StartCoroutine(LoadFromGameConfig());
        StartCoroutine(NotificationSimulator());
	}
	IEnumerator LoadFromGameConfig()
	{
		while (!ConfigData.ConfigsLoaded())
			yield return null;

		JSONObject freeChestData = GameConfig.GetFreeChestData ();
		if (freeChestData == null || !freeChestData.isContainer) {
			yield break;
		}
		int chestInterval = freeChestData.GetInt ("duration", 2);
		string intervalType = freeChestData.GetString ("ts", "hours");
		// Unit defaults to days unless "ts" is "hours" or "minutes"; an absent "duration" means 2,
		// and an absent "chest" means a cap of 0.
		System.TimeSpan interval = new System.TimeSpan (chestInterval, 0, 0, 0);
		if (intervalType == "hours") {
			interval = new System.TimeSpan (0, chestInterval, 0, 0);
		}
		if (intervalType == "minutes") {
			interval = new System.TimeSpan (0, 0, chestInterval, 0);
		}
		int maxChests = freeChestData.GetInt ("chest", 0);
		InitChestInterval (interval, maxChests);
		if (onChestUpdated != null) {
			onChestUpdated ();
		}

	}
    private IEnumerator NotificationSimulator()
    {
        // Polls every 5 seconds until this object is destroyed or play mode ends.
        while (this != null && Application.isPlaying)
        {
            yield return new WaitForSeconds(5f);

            if (intervalInited && chestStatusInited)
            {
                RefreshNextChestReceiveTime(); 
            }
        }
    }

	
	#endregion
}
