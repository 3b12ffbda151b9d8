/*
 * Form for creating a new company or editing the player's own, switching mode on whether
 * ProfileManager.m_clanId is set. OnEnable chooses the visible buttons, loads the current company
 * values in edit mode, and refreshes the medal, type and cost labels and the button state. Typed
 * text is kept in NameText and DescText, copied from the input fields when the blocking overlays
 * close. FillInCompanyData then writes those values, filtered, plus badge, type and medal
 * requirement into CompanyManager._myCompany before the create or update request is sent. Badge
 * choice goes through SelectBadgePanel, which calls back SetBadge and OnNameChange.
 */
using Crosstales.BWF;
using Crosstales.BWF.Model;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CompanyModule
{
    public partial class CreateCompanyPanel : BaseWindow
    {
        public TMP_InputField CompanyName;
        public TMP_InputField CompanyDescription;
        public TextMeshProUGUI _companyNameTarget;
        public TextMeshProUGUI _companyCost;
        public TextMeshProUGUI _companyType;
        public TextMeshProUGUI _medalsRequired;
        public TextMeshProUGUI _createLabel;

        public Image _badgeSprite;
        public TextMeshProUGUI _titleLabel;
        public CompanyMenuBar _bar;

        public Image BlockName;
        public Image BlockDescription;

        /// <summary>
        /// Values actually submitted; set by LoadDataFromCompany or by DisableBlockname and
        /// DisableBlockDesc when an overlay closes, not on every keystroke.
        /// </summary>
        private string NameText;
        private string DescText;
        /// <summary>
        /// Last value written back by LocalizationManager.TreatAsName, so a field that still holds
        /// it is not passed through again.
        /// </summary>
        private string tempname;
        private string tempdesc;

        /// <summary>
        /// Starts at the manager default; in edit mode LoadDataFromCompany replaces it with the
        /// company's current requirement.
        /// </summary>
        private int _requiredMedals = CompanyManager._defaultMedalReq;
        private bool _openCompany = true;
        public GameObject _createButton, _updateButton, _backButton, _leaveButton, _badgeSelectionPanel;

        private void OnEnable()
        {
            if (!string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                _createButton.SetActive(false);
                _updateButton.SetActive(true);
                _backButton.SetActive(true);
                _leaveButton.SetActive(true);
                _bar.gameObject.SetActive(true);

                // Runs after the buttons are set and before the label refresh at the end of
                // OnEnable, so the labels show the company's stored values.
                LoadDataFromCompany();

                GUIManager.instance.HideCompanySubMenu();
                GUIManager.instance.ShowBottomMenu(false);

                if (_titleLabel)
                {
                    _titleLabel.text = "Settings";
                }
            }
            else
            {
                _createButton.SetActive(true);
                _updateButton.SetActive(false);
                _backButton.SetActive(false);
                _leaveButton.SetActive(false);
                _bar.gameObject.SetActive(true);

                GUIManager.instance.ShowCompanySubMenu();
                GUIManager.instance.ShowBottomMenu(true);

                if (_bar != null)
                {
                    _bar.SetButton(GUIManager.Panel.CompanyCreatePanel);
                }
            }

            // Runs in both modes; OnNameChange sets whether the create and update buttons can be
            // pressed for the current inputs.
            SetReqMedalLabel();
            SetTypeLabel();
            SetCostLabel();
            OnNameChange();
        }

        public override void SendBackButtonClick()
        {
            if (GUIManager.instance)
            {
                GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            }
        }

        private void LoadDataFromCompany()
        {
            _requiredMedals = CompanyManager._myCompany._scoreReq;
            SetBadge(CompanyManager._myCompany._icon);
            if (CompanyName)
            {
                CompanyName.text = CompanyManager._myCompany._name;
                NameText = CompanyManager._myCompany._name;
            }

            if (CompanyDescription)
            {
                CompanyDescription.text = CompanyManager._myCompany._description;
                DescText = CompanyManager._myCompany._description;
            }

            // Any type string other than OPEN is treated as closed.
            if (CompanyManager._myCompany._type == "OPEN")
            {
                _openCompany = true;
            }
            else
            {
                _openCompany = false;
            }
        }

        internal void IncreaseRequiredMedals()
        {
            // At or above the maximum nothing changes. Below the minimum, e.g. 0 after
            // DecreaseRequiredMedals, the first press jumps straight to the minimum; otherwise one
            // step is added.
            if (_requiredMedals < CompanyManager._maximumMedalReq)
            {
                if (_requiredMedals < CompanyManager._minimumMedalReq)
                {
                    _requiredMedals = CompanyManager._minimumMedalReq;
                }
                else
                {
                    _requiredMedals += CompanyManager._medalReqStep;
                }
            }

            SetReqMedalLabel();
        }

        internal void DecreaseRequiredMedals()
        {
            // At or below the minimum the requirement drops straight to 0, so pressing down walks
            // minimum + step, minimum, 0.
            if (_requiredMedals > CompanyManager._minimumMedalReq)
            {
                _requiredMedals -= CompanyManager._medalReqStep;
            }
            else
            {
                _requiredMedals = 0;
            }

            SetReqMedalLabel();
        }

        internal void ChangeCompanyType()
        {
            _openCompany = !_openCompany;
            SetTypeLabel();
        }

        internal void OpenBadgeSelection()
        {
            if (!_badgeSelectionPanel) return;
            var selectBadgePanel = _badgeSelectionPanel.GetComponent<SelectBadgePanel>();
            selectBadgePanel._createCompanyPanel = this;

            // This panel and the bar are hidden while badges are picked; SelectBadgePanel
            // reactivates this panel when closing, which runs OnEnable again.
            _bar.gameObject.SetActive(false);
            _badgeSelectionPanel.SetActive(true);
            gameObject.SetActive(false);

            if (_backButton)
            {
                _backButton.gameObject.SetActive(true);
            }

            GUIManager.instance.ShowBottomMenu(false);
        }

        internal void CreateNewCompany()
        {
            // Gold is checked here as well as in CheckCost, but it is deducted only in
            // OnCompanyCreated, after the server replies.
            if (ProfileManager.m_PlayerGold < CompanyManager._companyCreationCost)
            {
                return;
            }

            FillInCompanyData();

            CompanyModuleRequests.CreateCompany(NetworkRequestManager.Instance, OnCompanyCreated);
        }

        internal void UpdateCompany()
        {
            FillInCompanyData();

            CompanyModuleRequests.UpdateCompany(NetworkRequestManager.Instance, OnCompanyUpdated);
        }

        private void FillInCompanyData()
        {
            // A new Company is created only when none is loaded, as in first-time creation; edit
            // mode changes the loaded one.
            if (CompanyManager._myCompany == null)
            {
                CompanyManager._myCompany = new Company();
            }

            if (CompanyName)
            {
                // Name and description pass through BWFManager.ReplaceAll with every filter
                // manager enabled before they are stored.
                CompanyManager._myCompany._name =
                    BWFManager.ReplaceAll(NameText, ManagerMask.All, new string[0]);
            }

            if (CompanyDescription)
            {
                CompanyManager._myCompany._description =
                    BWFManager.ReplaceAll(DescText, ManagerMask.All, new string[0]);
            }

            if (_badgeSprite)
            {
                // The sprite's name carries the badge identifier; SetBadge sets it to the badge
                // name.
                CompanyManager._myCompany._icon = _badgeSprite.sprite.name;
            }

            CompanyManager._myCompany._type = !_openCompany ? "CLOSED" : "OPEN";

            CompanyManager._myCompany._scoreReq = _requiredMedals;
        }

        internal void OnCompanyCreated(string data)
        {
            // The reply is parsed into CompanyManager first, then the creation cost is taken from
            // local gold and the profile is saved.
            CompanyManager.OnCompanyLoaded(data);

            ProfileManager.m_PlayerGold -= CompanyManager._companyCreationCost;

            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);
            ProfileManager.Instance.SavePlayer();
        }

        internal void OnCompanyUpdated(string data)
        {
            CompanyManager.OnCompanyLoaded(data);

            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);
        }

        private void SetReqMedalLabel()
        {
            if (_medalsRequired != null)
            {
                _medalsRequired.text = _requiredMedals.ToString();
            }
        }

        private void SetTypeLabel()
        {
            if (_companyType)
            {
                // A closed company shows the private label and is sent as CLOSED; an open one
                // shows public and is sent as OPEN.
                _companyType.text = !_openCompany
                    ? ScriptLocalization.Get("MoW/PRIVATE")
                    : ScriptLocalization.Get("MoW/PUBLIC");
            }
        }

        private void SetCostLabel()
        {
            if (_companyCost)
            {
                // Red marks the cost and create label when gold is short; in edit mode CheckCost
                // always passes, so they are green and white.
                if (!CheckCost())
                {
                    _companyCost.color = Color.red;
                    if (_createLabel)
                        _createLabel.color = Color.red;
                }
                else
                {
                    _companyCost.color = Color.green;
                    if (_createLabel)
                        _createLabel.color = Color.white;
                }

                _companyCost.text = CompanyManager._companyCreationCost.ToString();
            }
        }

        internal void SetBadge(string badgeName)
        {
            if (!_badgeSprite) return;
            _badgeSprite.gameObject.SetActive(false);
            // The sprite is renamed to the badge name so CheckIcon and FillInCompanyData can read
            // the badge back from the image.
            _badgeSprite.sprite = SpriteManager.Instance.GetBadgeSprite(badgeName);
            _badgeSprite.sprite.name = badgeName;
            _badgeSprite.gameObject.SetActive(true);

            // Also stored on the company at once, so a later LoadDataFromCompany, run when this
            // panel is enabled again, keeps the chosen badge.
            if (CompanyManager._myCompany != null)
            {
                CompanyManager._myCompany._icon = badgeName;
            }
        }

        public void OnNameChange()
        {
            // All three checks must pass for either button to be pressable.
            var nameApproved =
                CheckName() &&
                CheckCost() &&
                CheckIcon();

            if (_createButton != null)
            {
                _createButton.GetComponent<Button>().interactable = nameApproved;
            }

            if (_updateButton != null)
            {
                _updateButton.GetComponent<Button>().interactable = nameApproved;
            }
        }

        private bool CheckName()
        {
            // Reads the displayed text component _companyNameTarget, not the input field; blank
            // text or the literal CompanyName fails.
            return CompanyName != null &&
                   !string.IsNullOrEmpty(_companyNameTarget.text.Trim()) &&
                   _companyNameTarget.text.Trim() != "CompanyName";
        }

        private bool CheckCost()
        {
            // Players already in a company always pass, since the cost applies only to creation.
            return !string.IsNullOrEmpty(ProfileManager.m_clanId) || !(ProfileManager.m_PlayerGold < CompanyManager._companyCreationCost);
        }

        private bool CheckIcon()
        {
            return !string.IsNullOrEmpty(_badgeSprite.sprite.name);
        }

        public void OnCreateClicked()
        {
            // Name and cost are rechecked on click; the create button is then hidden so it cannot
            // send a second request.
            if (!CheckName() || !CheckCost()) return;
            CreateNewCompany();
            _createButton.SetActive(false);
        }

        public void OnUpdateClicked()
        {
            if (!CheckName()) return;
            UpdateCompany();
        }

        public void OnBackClicked()
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyInfoPanel);
        }

        public void EnableBlockname()
        {
            // Clears the field when editing starts; NameText keeps its old value until
            // DisableBlockname copies the new text.
            CompanyName.text = string.Empty;
            BlockName.gameObject.SetActive(true);
        }

        public void DisableBlockname()
        {
            // For Persian or Arabic UI, text containing Arabic glyphs is stored raw in NameText
            // while the field shows the TreatAsName result; tempname keeps an already converted,
            // unchanged field from being converted twice.
            if (LocalizationManager.CurrentLanguageCode == "fa" || LocalizationManager.CurrentLanguageCode == "ar")
            {
                if (LocalizationManager.HasArabicGlyphs(CompanyName.text))
                {
                    if (tempname != CompanyName.text)
                    {
                        NameText = CompanyName.text;
                        tempname = CompanyName.text = LocalizationManager.TreatAsName(NameText);
                    }
                }
                else
                {
                    NameText = CompanyName.text;
                }
            }
            else
            {
                NameText = CompanyName.text;
            }
            BlockName.gameObject.SetActive(false);
        }

        public void EnableBlockDesc()
        {
            CompanyDescription.text = string.Empty;
            BlockDescription.gameObject.SetActive(true);
        }

        public void DisableBlockDesc()
        {
            // Same handling as DisableBlockname, applied to the description with tempdesc and
            // DescText.
            if (LocalizationManager.CurrentLanguageCode == "fa" || LocalizationManager.CurrentLanguageCode == "ar")
            {
                if (LocalizationManager.HasArabicGlyphs(CompanyDescription.text))
                {
                    if (tempdesc != CompanyDescription.text)
                    {
                        DescText = CompanyDescription.text;
                        tempdesc = CompanyDescription.text = LocalizationManager.TreatAsName(DescText);
                    }
                }
                else
                {
                    DescText = CompanyDescription.text;
                }
            }
            else
            {
                DescText = CompanyDescription.text;
            }
            BlockDescription.gameObject.SetActive(false);
        }
    }
}
