/*
 * The company chest's progress shown on the company info and chest menus; its owners fill and
 * show it.
 */
using UnityEngine;

namespace CompanyModule
{
	public class CompanyChestProgressPanel : MonoBehaviour
	{
	}
}
