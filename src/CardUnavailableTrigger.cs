/*
 * Wraps the Collider on its own GameObject so other code can switch it on or off or read its
 * state; without a Collider the object destroys itself.
 */
using UnityEngine;

public class CardUnavailableTrigger : MonoBehaviour
{
    private Collider m_collider;

    public  bool IsEnabled => m_collider.enabled;

    private void Awake()
    {
        m_collider = GetComponent<Collider>();
        if (m_collider == null)
            Destroy(gameObject);
    }

    public void ShowUnavailableEvent()
    {
    }

    public void EnableCollider()
    {
        m_collider.enabled = true;
    }

    public void DisableCollider()
    {
        m_collider.enabled = false;
    }
}
