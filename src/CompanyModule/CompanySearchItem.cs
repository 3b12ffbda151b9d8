/*
 * One company in the search results: its badge, name, score, member count and medals needed to
 * join; tapping it opens the company's info.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CompanyModule
{
	public class CompanySearchItem : MonoBehaviour
	{
		public Image _badge;
		public TextMeshProUGUI _name;
		public TextMeshProUGUI _score;
		public TextMeshProUGUI _members;
		public TextMeshProUGUI _scoreRequired;
		public CheckCompanyInfoButton _infoButton;

		public void SetData(Company company)
		{
			gameObject.SetActive(company != null);
			if (company == null)
			{
				return;
			}
			if (_badge != null && SpriteManager.Instance != null)
			{
				_badge.sprite = SpriteManager.Instance.GetBadgeSprite(company._icon);
			}
			if (_name != null)
			{
				_name.text = company._name;
			}
			if (_score != null)
			{
				_score.text = company._score.ToString();
			}
			if (_members != null)
			{
				_members.text = company._members.Count + "/" + Company.MAX_MEMBERS;
			}
			if (_scoreRequired != null)
			{
				_scoreRequired.text = company._scoreReq.ToString();
			}
			if (_infoButton != null)
			{
				_infoButton._company = company;
			}
		}
	}
}
