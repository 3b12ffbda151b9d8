/*
 * Pushes the attached Rigidbody vertically every physics step by a networked SyncVar amount.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Downforce : NGNetworkBehaviour
{
    [SyncVar]
    public float DownforceGravity;

    public float NetworkDownforceGravity
    {
        get { return DownforceGravity; }
        // Setting through this property marks dirty bit 1 so the value is sent to clients.
        set { SetSyncVar(value, ref DownforceGravity, 1u); }
    }

    internal Rigidbody Rigidbody { get; set; }

    void Awake()
    {
        Rigidbody = this.GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        if (Rigidbody == null)
        {
            return;
        }
        // Positive values push upward, so a downward force needs a negative value.
        Rigidbody.AddForce(Vector3.up * DownforceGravity);
    }
}
