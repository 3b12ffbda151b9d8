/*
 * Draws one section of the no-man's-land capture state, taken from MatchManager and chosen by
 * RelativeCaptureAreaNumber. Each frame, Update reads the section's contested flag, capture
 * amount, owner team and dominating team. With a TeamImage assigned, it shows either the Contested
 * marker or the team image in the owner's colour. Without one, it fades the bars in or out. When
 * FillBar is assigned, it follows the capture amount, coloured by the owner, else by the
 * dominating team, else black. OnEnable sets the fill and colour straight away, and leaves alpha
 * and images to Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoMansLandIndic : MonoBehaviour
{
	/// <summary>
	/// Image that appears as a "back bar" for the Fill-Bar indicator (Usually appears in dark red)
	/// </summary>
	public Image BackBar;

	/// <summary>
	/// Fill bar thatchanges amount depending on how much in one direction a capture point is
	/// Changes color depending on which team owns the noman land segment
	/// </summary>
	public Image FillBar;

	/// <summary>
	/// Image that appears when a team owns the relative NML section
	/// </summary>
	public Image TeamImage;

	/// <summary>
	/// The contested and uncontested.
	/// </summary>
	public Image Contested;

	/// <summary>
	/// A value of 1 reads the first-section fields and 2 reads the second; any other value leaves
	/// the images untouched.
	/// </summary>
	public int RelativeCaptureAreaNumber = 1;

	private void Update()
	{
		// Returns when there is no match manager or no no-man's land, so the images keep whatever
		// they last showed.
		if (MatchManager.instance == null || !MatchManager.instance.NMLExists)
		{
			return;
		}
		if (RelativeCaptureAreaNumber == 1)
		{
			FirstNMLSectionCaptureIndicatorUpdate();
		}
		else if (RelativeCaptureAreaNumber == 2)
		{
			SecondNMLSectionCaptureIndicatorUpdate();
		}
	}

	private void FirstNMLSectionCaptureIndicatorUpdate()
	{
		bool firstNMLSectionIsContested = MatchManager.instance.FirstNMLSectionIsContested;
		float firstNMLSectionTotalCaptureAmount = MatchManager.instance.FirstNMLSectionTotalCaptureAmount;
		int firstNMLSectionCurrentOwnerTeam = MatchManager.instance.FirstNMLSectionCurrentOwnerTeam;
		int firstNMLSectionDominatingTeam = MatchManager.instance.FirstNMLSectionDominatingTeam;
		// The team-image branch and the bar-fading branch exclude each other, so an indicator with
		// a TeamImage never fades its bars here.
		if ((bool)TeamImage)
		{
			if (Contested != null)
			{
				Contested.gameObject.SetActive(firstNMLSectionIsContested);
			}
			TeamImage.gameObject.SetActive(!firstNMLSectionIsContested);
			// An owner of -1 gives no team colour, and the image turns black.
			if (firstNMLSectionCurrentOwnerTeam != -1)
			{
				TeamImage.color = MatchManager.GetTeamColor(firstNMLSectionCurrentOwnerTeam);
			}
			else
			{
				TeamImage.color = Color.black;
			}
		}
		else
		{
			if (firstNMLSectionIsContested)
			{
				if ((bool)FillBar)
				{
					// A duration of 0 hides the bars instantly while the section is contested.
					FillBar.CrossFadeAlpha(0f, 0f, ignoreTimeScale: true);
				}
				if ((bool)BackBar)
				{
					BackBar.CrossFadeAlpha(0f, 0f, ignoreTimeScale: true);
				}
			}
			else if (firstNMLSectionTotalCaptureAmount < 1f)
			{
				if ((bool)FillBar)
				{
					FillBar.CrossFadeAlpha(1f, 0f, ignoreTimeScale: true);
				}
				if ((bool)BackBar)
				{
					BackBar.CrossFadeAlpha(1f, 0f, ignoreTimeScale: true);
				}
			}
			// This check stands apart from the chain above. An uncontested amount of 0.4 snaps
			// both bars to full alpha, while an amount of 1 or more fades them out over one second
			// of scaled time, so a time scale of 0 stalls that fade.
			if (firstNMLSectionTotalCaptureAmount >= 1f)
			{
				if ((bool)FillBar)
				{
					FillBar.CrossFadeAlpha(0f, 1f, ignoreTimeScale: false);
				}
				if ((bool)BackBar)
				{
					BackBar.CrossFadeAlpha(0f, 1f, ignoreTimeScale: false);
				}
			}
		}
		if ((bool)FillBar)
		{
			// For example, 0.25 fills a quarter of the bar.
			FillBar.fillAmount = firstNMLSectionTotalCaptureAmount;
			// The owner's colour comes first, then the dominating team's, then black; an owner of
			// -1 with a dominating team of 0 gives team 0's colour.
			if (firstNMLSectionCurrentOwnerTeam != -1)
			{
				FillBar.color = MatchManager.GetTeamColor(firstNMLSectionCurrentOwnerTeam);
				return;
			}
			if (firstNMLSectionDominatingTeam != -1)
			{
				FillBar.color = MatchManager.GetTeamColor(firstNMLSectionDominatingTeam);
				return;
			}
			FillBar.color = Color.black;
		}
	}

	/// <summary>
	/// Mirrors FirstNMLSectionCaptureIndicatorUpdate but reads the Second* fields, so a change to
	/// one usually needs the same change in the other.
	/// </summary>
	private void SecondNMLSectionCaptureIndicatorUpdate()
	{
		bool secondNMLSectionIsContested = MatchManager.instance.SecondNMLSectionIsContested;
		float secondNMLSectionTotalCaptureAmount = MatchManager.instance.SecondNMLSectionTotalCaptureAmount;
		int secondNMLSectionCurrentOwnerTeam = MatchManager.instance.SecondNMLSectionCurrentOwnerTeam;
		int secondNMLSectionDominatingTeam = MatchManager.instance.SecondNMLSectionDominatingTeam;
		if ((bool)TeamImage)
		{
			if (Contested != null)
			{
				Contested.gameObject.SetActive(secondNMLSectionIsContested);
			}
			TeamImage.gameObject.SetActive(!secondNMLSectionIsContested);
			if (secondNMLSectionCurrentOwnerTeam != -1)
			{
				TeamImage.color = MatchManager.GetTeamColor(secondNMLSectionCurrentOwnerTeam);
			}
			else
			{
				TeamImage.color = Color.black;
			}
		}
		else
		{
			if (secondNMLSectionIsContested)
			{
				if ((bool)FillBar)
				{
					FillBar.CrossFadeAlpha(0f, 0f, ignoreTimeScale: true);
				}
				if ((bool)BackBar)
				{
					BackBar.CrossFadeAlpha(0f, 0f, ignoreTimeScale: true);
				}
			}
			else if (secondNMLSectionTotalCaptureAmount < 1f)
			{
				if ((bool)FillBar)
				{
					FillBar.CrossFadeAlpha(1f, 0f, ignoreTimeScale: true);
				}
				if ((bool)BackBar)
				{
					BackBar.CrossFadeAlpha(1f, 0f, ignoreTimeScale: true);
				}
			}
			if (secondNMLSectionTotalCaptureAmount >= 1f)
			{
				if ((bool)FillBar)
				{
					FillBar.CrossFadeAlpha(0f, 1f, ignoreTimeScale: false);
				}
				if ((bool)BackBar)
				{
					BackBar.CrossFadeAlpha(0f, 1f, ignoreTimeScale: false);
				}
			}
		}
		if ((bool)FillBar)
		{
			FillBar.fillAmount = secondNMLSectionTotalCaptureAmount;
			if (secondNMLSectionCurrentOwnerTeam != -1)
			{
				FillBar.color = MatchManager.GetTeamColor(secondNMLSectionCurrentOwnerTeam);
				return;
			}
			if (secondNMLSectionDominatingTeam != -1)
			{
				FillBar.color = MatchManager.GetTeamColor(secondNMLSectionDominatingTeam);
				return;
			}
			FillBar.color = Color.black;
		}
	}

	private void OnEnable()
	{
		// Unlike Update, this needs FillBar, because the helpers below write to it without
		// checking.
		if (MatchManager.instance == null || !MatchManager.instance.NMLExists || FillBar == null)
		{
			return;
		}
		if (RelativeCaptureAreaNumber == 1)
		{
			FirstNMLSectionCaptureIndicatorOnEnable();
		}
		else if (RelativeCaptureAreaNumber == 2)
		{
			SecondNMLSectionCaptureIndicatorOnEnable();
		}
	}

	/// <summary>
	/// Applies the same fill and colour rule as the end of the per-frame update, once, so the bar
	/// is right before the first Update.
	/// </summary>
	private void FirstNMLSectionCaptureIndicatorOnEnable()
	{
		float firstNMLSectionTotalCaptureAmount = MatchManager.instance.FirstNMLSectionTotalCaptureAmount;
		int firstNMLSectionCurrentOwnerTeam = MatchManager.instance.FirstNMLSectionCurrentOwnerTeam;
		int firstNMLSectionDominatingTeam = MatchManager.instance.FirstNMLSectionDominatingTeam;
		FillBar.fillAmount = firstNMLSectionTotalCaptureAmount;
		if (firstNMLSectionCurrentOwnerTeam != -1)
		{
			FillBar.color = MatchManager.GetTeamColor(firstNMLSectionCurrentOwnerTeam);
			return;
		}
		if (firstNMLSectionDominatingTeam != -1)
		{
			FillBar.color = MatchManager.GetTeamColor(firstNMLSectionDominatingTeam);
			return;
		}
		FillBar.color = Color.black;
	}

	private void SecondNMLSectionCaptureIndicatorOnEnable()
	{
		float secondNMLSectionTotalCaptureAmount = MatchManager.instance.SecondNMLSectionTotalCaptureAmount;
		int secondNMLSectionCurrentOwnerTeam = MatchManager.instance.SecondNMLSectionCurrentOwnerTeam;
		int secondNMLSectionDominatingTeam = MatchManager.instance.SecondNMLSectionDominatingTeam;
		FillBar.fillAmount = secondNMLSectionTotalCaptureAmount;
		if (secondNMLSectionCurrentOwnerTeam != -1)
		{
			FillBar.color = MatchManager.GetTeamColor(secondNMLSectionCurrentOwnerTeam);
			return;
		}
		if (secondNMLSectionDominatingTeam != -1)
		{
			FillBar.color = MatchManager.GetTeamColor(secondNMLSectionDominatingTeam);
			return;
		}
		FillBar.color = Color.black;
	}
}
