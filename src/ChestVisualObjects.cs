/*
 * Stages the 3D chest-opening scene. Only the selected chest sits at the display spot, and a
 * preview model of the reward is spawned under SpawnPosition. Particle effects are switched on and
 * off by rank. Start stores the static instance and parks every other chest at
 * UnusedChestPosition. The scroll coroutines move the selection by one and clear
 * CurrentlyRunningCoroutine after 0.8 seconds. RewardObject holds the spawned preview that the
 * character and command methods replace. Rank, counted from 1, chooses the particle and frame
 * index.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public partial class ChestVisualObjects : MonoBehaviour
{
	/// <summary>
	/// Set in Start; ShowResourceObject and ShowCommandRewardObject parent through
	/// instance.SpawnPosition, so Start must have run before either is called.
	/// </summary>
	public static ChestVisualObjects instance;

	[Header("Card Rewards")]
	public List<ChestCardRewardObject> CardRewards = new List<ChestCardRewardObject>();

	public List<ChestItem> Chests = new List<ChestItem>();

	/// <summary>
	/// Records the chest index that was selected when the scene started.
	/// </summary>
	public int StartId;
	/// <summary>
	/// Index into Chests of the shown chest; the scroll coroutines index Chests with it directly,
	/// so callers must keep it inside the list's range.
	/// </summary>
	public int SelectedChestId;
	public CharacterModule.CharacterManager.SquadTypes UnitReward;
	public CommandModule.CommandManager.CommandTypes CommandReward;
	/// <summary>
	/// Counted from 1: Rank 3 maps to index 2 in ExplosionParticles, IdleParticles and the icon
	/// preview's Frames.
	/// </summary>
	public int Rank;
	public int Amount = 1;
	/// <summary>
	/// The scroll coroutines set this back to null when they finish, so a null value means no
	/// scroll is in progress.
	/// </summary>
	public Coroutine CurrentlyRunningCoroutine;
	public GameObject SpawnPosition, UnusedChestPosition, DustParticle;
	public List<GameObject> ExplosionParticles = new List<GameObject>(), IdleParticles = new List<GameObject>();
	/// <summary>
	/// The preview model currently spawned under SpawnPosition.
	/// </summary>
	private GameObject RewardObject;

	private void Start()
	{
		instance = this;
		StartId = SelectedChestId;
		// The selected chest goes to Chests[1].BasePosition whichever index is selected, so the
		// list needs at least two entries.
		for (int i = 0; i < Chests.Count; i++)
			if (i == SelectedChestId)
				Chests[i].transform.localPosition = Chests[1].BasePosition;
			else
				Chests[i].transform.localPosition = UnusedChestPosition.transform.localPosition;
	}

	internal void ShowResourceObject(string resourcePath)
	{
		// Loads "ChestItems/<resourcePath>_ChestPreview"; if no such prefab exists, nothing is
		// spawned.
		GameObject rewardPreview = Resources.Load<GameObject>("ChestItems/" + resourcePath + "_ChestPreview");
		if (rewardPreview != null)
		{
			RewardObject = Instantiate(rewardPreview, instance.SpawnPosition.transform);
			RewardObject.transform.localPosition = Vector3.zero;
			RewardObject.transform.localEulerAngles = Vector3.zero;
		}
	}

	internal void ShowCharacterRewardObject(string characterPath)
	{
		if (SpawnPosition == null)
			return;
		// Drops the first five characters, so "abcdeX" becomes "X"; a path shorter than five
		// characters makes Remove throw.
		characterPath = characterPath.Remove(0, 5);
		GameObject goPrefab = Resources.Load<GameObject>("Characters/ChestPreviews/" + characterPath + "_ChestPreview");
		if (goPrefab == null)
		{
			Debug.LogError("Unable to load " + characterPath + "!");
			return;
		}

		// The old preview is destroyed only after the new prefab loaded, so a failed load leaves
		// the previous model showing.
		if (RewardObject != null)
			Destroy(RewardObject);

		RewardObject = Instantiate(goPrefab, SpawnPosition.transform);
		RewardObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		RewardObject.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
	}

	internal void ShowCommandRewardObject(string commandPath)
	{
		if (SpawnPosition == null)
			return;
		// Drops the first eight characters before building the CommandAgents preview path.
		commandPath = commandPath.Remove(0, 8);
		GameObject commandPreview = Resources.Load<GameObject>("CommandAgents/ChestPreviews/" + commandPath + "_ChestPreview");
		if (commandPreview != null)
		{
			if (RewardObject != null)
				Destroy(RewardObject);

			RewardObject = Instantiate(commandPreview, instance.SpawnPosition.transform);
			RewardObject.transform.localPosition = Vector3.zero;
			RewardObject.transform.localEulerAngles = Vector3.zero;
		}
		else
		{
			// Fallback when the command has no model of its own: a generic preview whose frame,
			// icon and background are filled in from Rank and CommandReward.
			GameObject goPrefab = Resources.Load<GameObject>("CommandAgents/ChestPreviews/ICONONLY_ChestPreview");
			if (goPrefab == null)
				return;
			if (RewardObject != null)
				Destroy(RewardObject);

			RewardObject = Instantiate(goPrefab, SpawnPosition.transform);
			RewardObject.transform.localPosition = Vector3.zero;
			RewardObject.transform.localEulerAngles = Vector3.zero;
			IconOnlyChestPreview iconOnlyObject = RewardObject.GetComponent<IconOnlyChestPreview>();
			// Rank 1 turns on Frames[0]; Rank must lie between 1 and Frames.Length.
			iconOnlyObject.Frames[Rank - 1].SetActive(true);
			Sprite iconSprite = PlayerCommandsModule.PlayerCommandsManager.GetCardSprite(CommandReward);
			iconOnlyObject.MainImage.GetComponent<SpriteRenderer>().sprite = iconSprite;
			Sprite rankSprite = CommandModule.CommandManager.GetUnitRankSprite(CommandReward);
			iconOnlyObject.Background.GetComponent<SpriteRenderer>().sprite = rankSprite;
		}
	}

	public IEnumerator ScrollRight()
	{
		// ChestItem.m_SelectedItem is static, so the old chest is parked before the reference
		// moves to the new index. The 0.8 second wait keeps CurrentlyRunningCoroutine set while
		// the move animation plays.
		SelectedChestId++;
		ChestItem.m_SelectedItem.transform.localPosition = UnusedChestPosition.transform.localPosition;
		ChestItem.m_SelectedItem = Chests[SelectedChestId];
		ChestItem.m_SelectedItem.transform.localPosition = Chests[1].BasePosition;
		ChestItem.m_SelectedItem.ChestAnimator.TrySetTrigger("MoveRightSide");
		yield return new WaitForSeconds(0.8f);
		CurrentlyRunningCoroutine = null;
	}

	public IEnumerator ScrollLeft()
	{
		SelectedChestId--;
		ChestItem.m_SelectedItem.transform.localPosition = UnusedChestPosition.transform.localPosition;
		ChestItem.m_SelectedItem = Chests[SelectedChestId];
		ChestItem.m_SelectedItem.transform.localPosition = Chests[1].BasePosition;
		ChestItem.m_SelectedItem.ChestAnimator.TrySetTrigger("MoveLeftSide");
		yield return new WaitForSeconds(0.8f);
		CurrentlyRunningCoroutine = null;
	}

	public void PlayExplosionEffect()
	{
		// Rank 0, or a rank above the number of particles, plays nothing.
		int i = Rank - 1;
		if (i >= 0 && i < ExplosionParticles.Count)
		{
			ExplosionParticles[i].SetActive(true);
			// Switched off again two seconds later by DelayDeactivate.
			StartCoroutine(DelayDeactivate(ExplosionParticles[i]));
		}
	}

	public void PlayIdleEffecct()
	{
		// Stays active until StopIdleEffect switches all idle particles off.
		int i = Rank - 1;
		if (i >= 0 && i < IdleParticles.Count)
			IdleParticles[i].SetActive(true);
	}

	public void StopIdleEffect()
	{
		for (int i = 0; i < IdleParticles.Count; i++)
		{
			IdleParticles[i].SetActive(false);
		}
	}

	public IEnumerator DelayDeactivate(GameObject objectToDeactivate)
	{
		yield return new WaitForSeconds(2f);
		// Unity's null check skips objects destroyed during the two-second wait.
		if (objectToDeactivate)
		{
			objectToDeactivate.SetActive(false);
		}
	}

	public void PlayDustParticle()
	{
		if (DustParticle)
		{
			DustParticle.SetActive(true);
			StartCoroutine(DelayDeactivate(DustParticle));
		}
	}
}
