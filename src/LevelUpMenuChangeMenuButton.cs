/*
 * Forwards the button click to NGNetworkManager.instance.SimpleBackClbk, passing false.
 */
using UnityEngine;

public class LevelUpMenuChangeMenuButton : MonoBehaviour
{
    public void ChangeMenuButtonClicked()
    {
        NGNetworkManager.instance.SimpleBackClbk(false);
    }
}
