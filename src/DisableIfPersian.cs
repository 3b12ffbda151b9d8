/*
 * Sets its own GameObject active every time the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableIfPersian : MonoBehaviour
{
    void OnEnable()
    {
        gameObject.SetActive(true);
    }
}
