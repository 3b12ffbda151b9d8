/*
 * A row showing one company member, which can also act as a plain divider. Clicked notifies the
 * parent panel and sets up the action buttons only when the row is not a divider, the profile's
 * clan id matches the member's company, and CanDoSomething finds a permitted action on this
 * member. Selected shows or hides the actions object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CompanyModule
{
    public partial class VisualMemberInfoItem : MonoBehaviour
    {
        #region Public vars
        public TextMeshProUGUI _memberName;
        public TextMeshProUGUI _memberPosition;
        public TextMeshProUGUI _memberRank;
        public TextMeshProUGUI _memberScore;
        public Image _rankIcon;
        public CompanyInfoPanel _parent;
        public CompanyMemberActions _actions;
        public CompanyMember _member;
        #endregion

        #region Private vars
        private bool _selected;
        private bool _divider;
        public GameObject _memberScoreIcon, _memberInfoContainer;
        #endregion

        #region Properties
        public bool Selected { get
            {
                return _selected;
            }
            set
            {
                // Needs _actions assigned, unlike Clicked, which checks it first.
                _actions.gameObject.SetActive(value);
                _selected = value;
            }
        }

        public bool Divider { get => _divider;
            set
            {
                _divider = value;
                // Clearing Divider later does not re-show the container.
                if(_divider && _memberInfoContainer)
                {
                    _memberInfoContainer.SetActive(false);
                }
            }
        }
        #endregion

        #region Methods
        public void Clicked()
        {
            if(Divider)
            {
                return;
            }
            if (!CanDoSomething())
            {
                return;
            }
            // An empty clan id ends here, before the comparison with the member's company id.
            if (string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                return;
            }
            if (ProfileManager.m_clanId != _member._company._id)
            {
                return;
            }

            if (_parent)
            {
                _parent.OnItemSelected(this);
            }

            if(_actions)
            {
                _actions.SetButtons();
            }
        }

        public bool CanDoSomething()
        {
            // A lower rank number outranks a higher one. Example: my rank 2, member rank 3 allows
            // kick or demote but not promote, since 3 − 2 = 1 is not above 1. Demote also needs
            // the member's rank below 6.
            return (CompanyManager._myRankInfo._canKick && CompanyManager._myRankInfo._rank < _member._rank) ||
                (CompanyManager._myRankInfo._canPromote && CompanyManager._myRankInfo._rank < _member._rank && (_member._rank - CompanyManager._myRankInfo._rank) > 1) ||
                (CompanyManager._myRankInfo._canDemote && CompanyManager._myRankInfo._rank < _member._rank && _member._rank < 6);
        }
        #endregion
    }
}
