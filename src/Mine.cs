/*
 * Networked team mine: the server arms it after a short delay and detonates it when an enemy
 * Character enters its trigger during a started match, then tells clients through an RPC. On
 * clients, the mine is drawn only for the local player's team or while an enemy radar covers it.
 * The RPC runs Explode, which spawns effects, plays a sound and shakes the camera. Both the server
 * and the clients destroy the object one second after detonating.
 */
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(CommandAgent))]
public class Mine : NGNetworkBehaviour
{
    #region LIFETIME

    // how many seconds the mine wait until it can explode
    // This is to prevent mine explosion at creation moment
    public bool shakeCamera = true;
    public float VFXLifeTime = 5f;
    /// <summary>
    /// Deployment countdown in seconds, decreased only on the server; HasBeenDeployed becomes true
    /// once it reaches zero or below.
    /// </summary>
    private float _deployTimeLeft = 1f;

    internal bool HasBeenDeployed
    {
        get
        {
            return _deployTimeLeft <= 0;
        }
    }

    public AudioClip[] explosionSounds;
    
    #endregion   

    #region MEMBERS

    private Character collidingCharacter;
    private ITeam owner;

    public Renderer mineRenderer;
    public CommandAgent commandAgent;

    private bool canSeeMine;
    private bool initialized;
    /// <summary>
    /// Set on the server when the mine triggers and on clients in Explode; it blocks a second
    /// detonation and stops LateUpdate from updating the visuals.
    /// </summary>
    private bool _hasExploded;

    public GameObject glowParticles;
    public GameObject explosionPrefab;
    /// <summary>
    /// Invoked on the server with the mine's position when it triggers.
    /// </summary>
    public System.Action<Vector3> exploded;

    #endregion

    #region MonoBehaviour events

    public override void OnStartClient()
    {
        Init();
    }

    private void Init()
    {
        if (initialized)
        {
            return;
        }

        // Marked before the agent check, so a mine without a CommandAgent skips the visibility
        // setup for good.
        initialized = true;

        if (commandAgent == null)
        {
            return;
        }
        
        // Requires Squad.playerInstance to exist when the client starts this object.
        canSeeMine = commandAgent.team == Squad.playerInstance.team;
        if (mineRenderer != null)
        {
            mineRenderer.enabled = canSeeMine;
            
        }
        if (glowParticles != null)
        {
            glowParticles.SetActive(canSeeMine);
        }
    }

    /// <summary>
    /// True when a built radar of another team is within its visionRange, e.g. a radar with
    /// visionRange 20 at distance 15. Otherwise true only for the local player's team, and always
    /// true without a CommandAgent.
    /// </summary>
    public bool isVisible
    {
        get
        {
            if (commandAgent != null)
            {
                for (int n = 0; n < Building.allInstances.Count; ++n)
                {
                    var building = Building.allInstances[n];
                    // Skips destroyed entries and buildings on the mine's own team.
                    if (!building || building.team == commandAgent.team)
                    {
                        continue;
                    }

                    if (!building.IsBuilt)
                    {
                        continue;
                    }

                    var radarBuilding = building as Radar_Building;
                    if (radarBuilding == null)
                    {
                        continue;
                    }
                    var distance = Vector3.Distance(building.cachedTransform.position, cachedTransform.position);
                    if (distance < building.visionRange)
                    {
                        Debug.LogError("is a radar");
                        return true;
                    }
                }

                return commandAgent.team == Squad.playerInstance.team;
            }

            return true;
        }
    }

    [ClientCallback]
    private void LateUpdate()
    {
        if (!NetworkClient.active)
        {
            return;
        }

        if (_hasExploded)
        {
            return;
        }

        if (commandAgent == null)
        {
            return;
        }

        // Re-evaluated each frame, so the mine appears or hides as radar coverage changes.
        ShowVisuals(isVisible);
    }

    [ServerCallback]
    private void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        if (!HasBeenDeployed)
        {
            // Unscaled time, so arming continues even when the time scale is slowed or zero.
            _deployTimeLeft -= Time.unscaledDeltaTime;
        }
    }

    private void ShowVisuals(bool visible)
    {
        if (mineRenderer != null && mineRenderer.enabled != visible)
        {
            mineRenderer.enabled = visible;
        }
        if (glowParticles != null && glowParticles.activeSelf != visible)
        {
            glowParticles.SetActive(visible);
        }
    }

    // server side
    [ServerCallback]
    private void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        if (!HasBeenDeployed)
        {
            return;
        }

        if (_hasExploded)
        {
            return;
        }

        if (MatchManager.instance == null || !MatchManager.instance.matchStarted)
        {
            return;
        }

        collidingCharacter = other.gameObject.GetComponent<Character>();
        // Non-characters and same-team characters are ignored, and the mine stays armed.
        if (collidingCharacter == null || commandAgent == null || commandAgent.team == collidingCharacter.team)
        {
            return;
        }

        // Set before notifying clients, so later trigger events return early.
        _hasExploded = true;

        CallRpcShowExplosion();

        if (exploded != null)
        {
            exploded(cachedTransform.position);
        }
        
        Destroy(this.gameObject, 1f);
    }

    [ClientRpc]
    public void RpcShowExplosion()
    {
        Explode();
    }

    private static int kRpcRpcShowExplosion;

    /// <summary>
    /// Registers InvokeRpcRpcShowExplosion as the handler for this RPC id, so incoming messages
    /// reach the matching Mine.
    /// </summary>
    static Mine()
    {
        kRpcRpcShowExplosion = 460146499;
        NetworkBehaviour.RegisterRpcDelegate(typeof(Mine), kRpcRpcShowExplosion, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcShowExplosion));
        NetworkCRC.RegisterBehaviour("Mine", 0);
    }

    protected static void InvokeRpcRpcShowExplosion(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcShowExplosion called on server.");
            return;
        }
        ((Mine)obj).RpcShowExplosion();
    }

    public void CallRpcShowExplosion()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcShowExplosion called on client.");
            return;
        }
        // The message holds two header values, the packed RPC id and this object's netId, and is
        // sent on channel 0.
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcShowExplosion);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 0, "RpcShowExplosion");
    }

    [Client]
    public void Explode()
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void Mine::Explode()' called on server");
            return;
        }
        // If the match has not started, the client skips everything and _hasExploded stays false.
        if (MatchManager.instance == null || !MatchManager.instance.matchStarted)
        {
            return;
        }

        _hasExploded = true;
        ShowExplosionVisuals();
        PlayExplosionSound();

        if (shakeCamera)
        {
            // Shake duration comes from the config key, with 0.5 seconds as the default.
            CameraShake.ShakeAll(GameConfig.GetConfigValue("CAMERA_EXPLOSION_SHAKE_DURATION", 0.5f));
        }
        Destroy(this.gameObject, 1f);
    }

    private void ShowExplosionVisuals()
    {
        if (explosionPrefab == null)
        {
            return;
        }

        // Placed at the mine's position and destroyed after VFXLifeTime seconds, which defaults to
        // 5.
        var go = GameObject.Instantiate(explosionPrefab);
        var tr = go.transform;
        tr.position = cachedTransform.position;

        var animator = go.GetComponentInChildren<Animator>();
        if (animator != null && !animator.enabled)
        {
            animator.enabled = true;
        }

        var particleSystem = go.GetComponent<ParticleSystem>();
        if (particleSystem != null)
        {
            // Played by hand only when it would not start itself on awake.
            if (!particleSystem.main.playOnAwake)
            {
                particleSystem.Play();
            }
        }

        Destroy(go, VFXLifeTime);
    }

    private void PlayExplosionSound()
    {
        if (AudioManager.instance == null)
        {
            return;
        }

        if (explosionSounds == null || explosionSounds.Length == 0)
        {
            return;
        }

        // The integer Random.Range excludes its maximum, so three clips give index 0, 1 or 2.
        AudioClip clip = explosionSounds[Random.Range(0, explosionSounds.Length)];
        if (clip != null)
        {
            AudioManager.instance.PlayOneShot(clip, cachedTransform.position);
        }
    }
    #endregion
}
