/*
 * Provides a public ShootEvent method that does nothing when called.
 */
using UnityEngine;

public class DummyShootEvent : MonoBehaviour
{
    public void ShootEvent()
    {
    }
}
