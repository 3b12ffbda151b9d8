/*
 * The kick, promote and demote buttons under a selected company member. A button is active only
 * when the player's company rank allows that action on that member (a lower rank number is higher).
 */
using UnityEngine;

namespace CompanyModule
{
	public class CompanyMemberActions : MonoBehaviour
	{
		public VisualMemberInfoItem _parent;
		public CompanyMemberInteractionButton[] _buttons = new CompanyMemberInteractionButton[0];

		/// <summary>
		/// Same rules as VisualMemberInfoItem.CanDoSomething, one action at a time.
		/// </summary>
		public void SetButtons()
		{
			if (_parent == null || _parent._member == null)
			{
				return;
			}
			CompanyRank me = CompanyManager._myRankInfo;
			int memberRank = _parent._member._rank;
			bool outranks = me._rank < memberRank;
			for (int i = 0; i < _buttons.Length; i++)
			{
				CompanyMemberInteractionButton button = _buttons[i];
				if (button == null)
				{
					continue;
				}
				bool allowed = false;
				switch (button._action)
				{
					case CompanyMemberInteractionButton.ActionType.KICK:
						allowed = me._canKick && outranks;
						break;
					case CompanyMemberInteractionButton.ActionType.PROMOTE:
						allowed = me._canPromote && outranks && memberRank - me._rank > 1;
						break;
					case CompanyMemberInteractionButton.ActionType.DEMOTE:
						allowed = me._canDemote && outranks && memberRank < 6;
						break;
				}
				if (allowed)
				{
					button.ActivateButton();
				}
				else
				{
					button.DeactivateButton();
				}
			}
		}
	}
}
