/*
 * A Unity component with one public method, Temp, whose body is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableRaycasts : MonoBehaviour
{
    public void Temp()
    {
    }
}
