/*
 * Fires an artillery shell from this platform at a target. On the server, InitiateMissileLaunch
 * stores the target, a snapshot of its position, the flight time and an explosion callback. It
 * then plays the shoot animation locally and sends an RPC so clients play it too. ShootEvent uses
 * those stored fields, so it must run after a launch has been started. Clients play the shot
 * sound, and the server instantiates AmmoPrefab, sets its ballistic velocity and spawns it on the
 * network.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HQArtilleryPlatform : NGNetworkBehaviour
{
    public Transform LaunchPoint;
    public Animator ArtilleryAnimator;

    /// <summary>
    /// Passed to ShootAI.LaunchVelocityArc as the arc height, and the inspector keeps it between 15
    /// and 100.
    /// </summary>
    [Range(15f, 100f)]
    public float ArcHeight = 75f;

    /// <summary>
    /// Each InitiateMissileLaunch overwrites this, so the default of 1 only matters if ShootEvent
    /// runs before any launch.
    /// </summary>
    private float _artilleryFlightTime = 1f;

    /// <summary>
    /// Position captured when the launch starts, used as the aim point if the target object is gone
    /// by the time the shell is fired.
    /// </summary>
    private Vector3 _missileTargetPosition;
    public GameObject AmmoPrefab;
    private GameObject _missileTarget;
    private System.Action<Vector3> _explosionCallback;

    private void OnDestroy()
    {
        // Releases the delegate, so this component no longer holds it or anything it captures.
        _explosionCallback = null;
    }

    [Server]
    internal void InitiateMissileLaunch(GameObject missileTarget, float artilleryFlightTime, System.Action<Vector3> explosion)
    {
        // don't let clients request spawn
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void HQArtilleryPlatform::InitiateMissileLaunch(UnityEngine.GameObject,System.Single,System.Action`1<UnityEngine.Vector3>)' called on client");

            return;
        }

        // Returning here, before any state is stored, means no animation plays when there is
        // nothing to fire.
        if (AmmoPrefab == null)
        {
            return;
        }

        _explosionCallback = explosion;
        _missileTarget = missileTarget;
        _missileTargetPosition = missileTarget.transform.position;
        _artilleryFlightTime = artilleryFlightTime;

        PlayShootAnimation();
        if (NG.GameServer.IsServer)
        {
            // Local playback above covers the server's own instance, and this RPC relays the same
            // trigger to clients.
            CallRpcPlayshootAnimation();
        }
    }

    [ClientRpc]
    public void RpcPlayshootAnimation()
    {
        PlayShootAnimation();
    }

    public void ShootEvent()
    {
        // client responsible for playing sounds
        if (isClient)
        {
            // On a host both branches run, so the sound plays and the missile is spawned in the
            // same call.
            PlayArtilleryShootSound();
        }

        // server responsible for spawning missiles
        if (!isServer)
        {
            return;
        }

        var missile = Instantiate(AmmoPrefab);

        var grenade = missile.GetComponent<Grenade>();
        // Grenade is optional. Without it no explosion callback is attached, and null is passed on
        // to LaunchVelocityArc.
        if (grenade != null)
        {
            grenade.exploded = _explosionCallback;
        }

        var rb = missile.GetComponent<Rigidbody>();
        // Without a Rigidbody no velocity can be applied, so the instance is destroyed before it
        // is ever spawned on the network.
        if (rb == null)
        {
            Destroy(missile);
            return;
        }

        missile.transform.position = LaunchPoint.position;
        // Unity's overloaded != treats a destroyed target as null, so a live target is tracked to
        // its current position, otherwise the launch-time snapshot is used.
        rb.velocity = ShootAI.LaunchVelocityArc(LaunchPoint.position,
                                                    _missileTarget != null ? _missileTarget.transform.position : _missileTargetPosition,
                                                    ArcHeight,
                                                    _artilleryFlightTime,
                                                    grenade);

        // Spawned last, so position and velocity are already set when the object is registered on
        // the network.
        NetworkServer.Spawn(missile);
    }

    public void PlayShootAnimation()
    {
        if (ArtilleryAnimator == null)
        {
            return;
        }

        // A disabled Animator would not act on the trigger, so it is switched back on first.
        if (!ArtilleryAnimator.enabled)
        {
            ArtilleryAnimator.enabled = true;
        }

        ArtilleryAnimator.TrySetTrigger("shoot");
    }

    private void PlayArtilleryShootSound()
    {
        // Unity object truthiness rejects both null and destroyed references, so a missing
        // manager, clip or launch point silently skips the sound.
        if (AudioManager.instance && AudioManager.instance.artilleryShot && LaunchPoint)
        {
            AudioManager.instance.PlayOneShot(AudioManager.instance.artilleryShot, LaunchPoint.transform);
        }
    }

    private void UNetVersion()
    {
    }

    /// <summary>
    /// Client-side handler for the RPC id registered in the static constructor; it casts the
    /// receiving behaviour and plays the animation.
    /// </summary>
    protected static void InvokeRpcRpcPlayshootAnimation(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcPlayshootAnimation called on server.");
            return;
        }
        ((HQArtilleryPlatform)obj).RpcPlayshootAnimation();
    }

    public void CallRpcPlayshootAnimation()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcPlayshootAnimation called on client.");
            return;
        }

            // The message carries the RPC id and this object's netId, so receivers dispatch it to
            // the matching handler on this instance; it is sent on channel 0.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcPlayshootAnimation);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(networkWriter, 0, "RpcPlayshootAnimation");
    }

    private static int kRpcRpcPlayshootAnimation;
    static HQArtilleryPlatform()
    {
        kRpcRpcPlayshootAnimation = 1570268127;
        // Links the RPC id to InvokeRpcRpcPlayshootAnimation, so an incoming message with that id
        // reaches this class.
        NetworkBehaviour.RegisterRpcDelegate(typeof(HQArtilleryPlatform), kRpcRpcPlayshootAnimation, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcPlayshootAnimation));
        NetworkCRC.RegisterBehaviour("HQArtilleryPlatform", 0);
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // This class has no synced fields of its own, so only the base class's dirty result is
        // returned.
        bool result = false;
        bool baseResult = base.OnSerialize(writer, forceAll);
        return (result || baseResult);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
