/*
 * Shows a card's icon and rank frame. ShowRankEdge activates only the edge whose list index equals
 * rank minus one, so rank 3 shows CardRankEdges[2], and shows the rarity image only at rank 5.
 */
using System.Collections.Generic;
using CharacterModule;
using PlayerUnitsModule;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Behaviour for CardTemplate.
/// </summary>
public class CardTemplate : MonoBehaviour 
{
	public Image Icon;
	public Image Rarity;

	public List<Image> CardRankEdges = new List<Image>();

	public void ShowRankEdge(int rank)
	{
		if (CardRankEdges == null)
		{
			return;
		}

		for (int i = 0; i < CardRankEdges.Count; i++)
		{
			var edge = CardRankEdges [i];

			if (edge == null)
			{
				continue;
			}

			edge.gameObject.SetActive ((rank-1)==i);
		}

		ToolKit.SetActive (Rarity, rank == 5);
	}
}
