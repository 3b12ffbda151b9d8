/*
 * The company menu's tab bar (info, search, create, chat, friends): highlights the tab of the open
 * company panel.
 */
using UnityEngine;

namespace CompanyModule
{
	public class CompanyMenuBar : MonoBehaviour
	{
		[System.Serializable]
		public class Tab
		{
			public GUIManager.Panel panel;
			public CompanyBottomMenuButton button;
		}

		public Tab[] _tabs = new Tab[0];

		public void SetButton(GUIManager.Panel panel)
		{
			for (int i = 0; i < _tabs.Length; i++)
			{
				if (_tabs[i] == null || _tabs[i].button == null)
				{
					continue;
				}
				if (_tabs[i].panel == panel)
				{
					_tabs[i].button.Activate();
				}
				else
				{
					_tabs[i].button.Deactivate();
				}
			}
		}
	}
}
