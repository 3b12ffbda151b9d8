/*
 * One promote, demote or kick button in a member action menu. ActivateButton draws it white and
 * enables clicks; DeactivateButton draws it grey and makes clicks do nothing. An active click
 * sends the request for the member held by the parent's parent, and passes the top panel's
 * SetUpCompany as the callback that receives the server reply.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CompanyModule
{
    public class CompanyMemberInteractionButton : MonoBehaviour
    {
        public Text _label;
        public Image _underline;
        public ActionType _action;

        /// <summary>
        /// Starts false, so clicks do nothing until ActivateButton runs.
        /// </summary>
        private bool _active = false;

        public CompanyMemberActions _parent;

        internal void ActivateButton()
        {
            if (_underline)
            {
                _underline.color = new Color32(255, 255, 255, 255);
            }
            if (_label)
            {
                _label.color = new Color32(255, 255, 255, 255);
            }

            _active = true;
        }

        internal void DeactivateButton()
        {
            if (_underline)
            {
                _underline.color = Color.grey;
            }
            if (_label)
            {
                _label.color = Color.grey;
            }

            _active = false;
        }

        #region userInput
        public void Clicked()
        {
            if (!_active)
            {
                return;
            }

            if (_parent)
            {
                // Promote sends the member's rank minus one and demote sends it plus one, as built
                // in CompanyModuleRequests; for example, promoting rank 3 requests rank 2.
                switch(_action)
                {
                    case ActionType.PROMOTE:
                        CompanyModuleRequests.PromoteCompanyMember(NetworkRequestManager.Instance, _parent._parent._member, _parent._parent._parent.SetUpCompany);
                        break;
                    case ActionType.DEMOTE:
                        CompanyModuleRequests.DemoteCompanyMember(NetworkRequestManager.Instance, _parent._parent._member, _parent._parent._parent.SetUpCompany);
                        break;
                    case ActionType.KICK:
                        CompanyModuleRequests.KickCompanyMember(NetworkRequestManager.Instance, _parent._parent._member, _parent._parent._parent.SetUpCompany);
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion


        public enum ActionType
        {
            KICK,
            DEMOTE,
            PROMOTE
        }

    }
}
