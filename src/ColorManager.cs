/*
 * Keeps one scene-wide set of inspector-set colors behind Instance, which returns null until Awake
 * runs. Team and rank numbers map to those colors, and unknown values fall back to a default.
 */
using UnityEngine;

public class ColorManager : MonoBehaviour
{
	// Static singleton property
	private static ColorManager _instance;

	[Header("Team Colors")]
	public  Color32	Team0Color;
	public  Color32	Team1Color;
	public  Color32	NeutralColor;
	public  Color32	ContestedColor;

	[Header("Rank Colors")]
	public  Color32	RankColor1;
	public  Color32	RankColor2;
	public  Color32	RankColor3;
	public  Color32	RankColor4;
	public  Color32	RankColor5;

	[Header("Label Colors")]
	public  Color32	SuccessfulColor;
	public  Color32	DefaultColor;

	[Header("Gold Label Colors")]
	public  Color32	AvailableGoldColor;
	public  Color32	UnavailableGoldColor;

	[Header("Misc Colors")]
	public  Color32	FlashColor;

	/// Singleton pattern
	public static ColorManager Instance
	{
		get
		{
			return _instance;
		}
	}

	private void Awake()
	{
		// A duplicate destroys its whole GameObject and leaves the existing instance in place.
		if (_instance != null && _instance != this)
		{
			Destroy(this.gameObject);
			
			return;
		}

		_instance = this;
	}

	public Color32	GetTeamColor(int team)
	{
		// Only -1 and 1 have their own cases, so 0, 2 or any other value gives Team0Color.
		switch (team)
		{
			case -1:
				return NeutralColor;
			case 1:
				return Team1Color;
			default:
				return Team0Color;
		}
	}
	
	public Color32	GetRankColor(int rank)
	{
		// Ranks outside 1 to 5, such as 0 or 6, fall back to RankColor1.
		switch (rank)
		{
			case 1:
				return RankColor1;
			case 2:
				return RankColor2;
			case 3:
				return RankColor3;
			case 4:
				return RankColor4;
			case 5:
				return RankColor5;
			default:
				return RankColor1;
		}
	}
}
