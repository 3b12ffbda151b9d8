using UnityEngine;

/// <summary>
/// Empty Start and Update; the component currently adds no behaviour.
/// </summary>
public class LobbyInfoPanel : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
