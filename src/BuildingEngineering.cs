/*
 * Drives a building from placement to completion over the network. The server sets team, stats and
 * id through Initialize, either directly via Init or on clients through CallRpcInit and RpcInit.
 * Each client saves its renderers' original colours in OnStartClient and shows the building
 * translucent. Every server frame, Update uses CheckEngineers to find the engineer whose
 * BuildingId matches _myId; once it is within EngineerRange, _buildingProgress counts up to
 * TimeToBuild and RpcCompleteBuilding makes the building solid and usable. If that engineer dies
 * first, RpcEngineerDied tears the building down instead, and _allDone stops further updates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using DalmeVia.Framework.Core;

public class BuildingEngineering : NGNetworkBehaviour {
    /// <summary>
    /// Shared by every building: CheckEngineers scans it for the engineer whose BuildingId equals
    /// this building's _myId, and an Engineer removes itself once consumed.
    /// </summary>
    public static List<Engineer> EngineerList = new List<Engineer>();

    public Building Building;

    public List<MeshRenderer> MeshRenderers = new List<MeshRenderer>();
    public List<SkinnedMeshRenderer> SkinnedMeshRenderers = new List<SkinnedMeshRenderer>();
    public List<GameObject> SupportUnits = new List<GameObject>();

    /// <summary>
    /// Original material colours, one entry per renderer index so ChangeAlpha can pair them; null
    /// renderers get a white placeholder to keep the indices aligned.
    /// </summary>
    private List<Color> _matColors = new List<Color>();
    private List<Color> _matColorsSkinned = new List<Color>();

    [SyncVar] private bool _engineerApproached;
    [SyncVar] private bool _engineerDied;
    [SyncVar] private bool _allDone;
    [SyncVar] [HideInInspector] public bool IsInit;

    [SyncVar] private int _myId;
    /// <summary>
    /// Opacity used while the building is unfinished; 0.2 gives each saved colour an alpha of 0.2.
    /// </summary>
    [SyncVar] private float SetAlpha = 0.2f;

    private BoxCollider _myCollider;
    private UnityEngine.AI.NavMeshObstacle _myNavMesh;

    /// <summary>
    /// Seconds counted since an engineer arrived, compared with BuildingStats.TimeToBuild.
    /// </summary>
    [SyncVar] private float _buildingProgress;
    private bool buildingIndicActivated;

    [ClientRpc]
    public void RpcInit(int id, int level, int team) {
        Initialize(id, level, team);
    }

    private static int kRpcRpcInit;

    static BuildingEngineering() {
        // The same id is registered here and written by CallRpcInit, so an incoming message is
        // routed to InvokeRpcRpcInit.
        kRpcRpcInit = -1656575709;
        NetworkBehaviour.RegisterRpcDelegate(typeof(BuildingEngineering), kRpcRpcInit, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcInit));
        NetworkCRC.RegisterBehaviour("BuildingEngineering", 0);
    }

    /// <summary>
    /// Reads the arguments in the order CallRpcInit writes them: id, level, team; a negative value
    /// survives the int-to-uint-to-int round trip because unchecked casts keep the bits.
    /// </summary>
    protected static void InvokeRpcRpcInit(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcInit called on server.");
            return;
        }
        ((BuildingEngineering)obj).RpcInit((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    public void CallRpcInit(int id, int level, int team) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcInit called on client.");
            return;
        }
        // InvokeRpcRpcInit depends on this write order: a leading short of 0, short 2, the RPC id,
        // this object's netId, then the three arguments.
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcInit);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)id);
        networkWriter.WritePackedUInt32((uint)level);
        networkWriter.WritePackedUInt32((uint)team);
        SendRPCInternal(networkWriter, 0, "RpcInit");
    }

   /// <summary>
   /// Server-side entry point; the IsInit guard in Initialize makes any later call on the same
   /// object a no-op.
   /// </summary>
   public void Init(int id, int level, int team) {
        Initialize(id, level, team);
    }

    public override void OnStartClient() {
        base.OnStartClient();
        // Hidden until its colours are captured; Initialize and RpcCompleteBuilding make it
        // visible again.
        Building.ShouldBeVisible(false);

        _matColors = new List<Color>();
        _matColorsSkinned = new List<Color>();

        foreach (MeshRenderer meshRenderer in MeshRenderers) {
            if (meshRenderer == null || meshRenderer.material == null) {
                _matColors.Add(Color.white);
                continue;
            }

            _matColors.Add(meshRenderer.material.GetColor("_Color"));
        }

        foreach (SkinnedMeshRenderer meshRenderer in SkinnedMeshRenderers) {
            if (meshRenderer == null || meshRenderer.material == null) {
                _matColorsSkinned.Add(Color.white);
                continue;
            }

            _matColorsSkinned.Add(meshRenderer.material.GetColor("_Color"));
        }

        foreach (var support in SupportUnits) {
            if (support == null) {
                continue;
            }
            support.SetActive(false);
        }

        // Makes the unfinished building translucent at SetAlpha; shadows stay off until alpha
        // reaches 1.
        ChangeAlpha(SetAlpha);
    }

    internal void Initialize(int id, int level, int team) {
  
        // Repeated calls, such as Init followed by RpcInit on a host, are ignored once IsInit is
        // set.
        if (IsInit) {
            return;
        }

        Building.team = team;
        _myCollider = GetComponent<BoxCollider>();
        _myNavMesh = GetComponent<UnityEngine.AI.NavMeshObstacle>();
        Building.IsBuilt = false;

        // The obstacle and collider stay disabled until RpcCompleteBuilding, so units can pass
        // through an unfinished building.
        if (_myNavMesh) {
            _myNavMesh.enabled = false;
        }

        _myId = id;

        Building.InitStats(level);
        
        _myCollider.enabled = false;
        Building.ShouldBeVisible(true);

        IsInit = true;
    }

    /// <summary>
    /// Keeps each saved colour's RGB and replaces only its alpha; renderers receive shadows only at
    /// full opacity, so 0.2 leaves them translucent and unshadowed while 1 restores both.
    /// </summary>
    private void ChangeAlpha(float alpha = 1f) {
        if (isServer) {
            Building.ShouldBeVisible(true, true);
        }
        for (int i = 0; i < MeshRenderers.Count; i++) {
            var renderer = MeshRenderers[i];
            // Renderers that were null or had no material at start hold a placeholder colour, and
            // the index check prevents reading past the saved list.
            if (renderer == null || renderer.material == null || i >= _matColors.Count) {
                continue;
            }

            Color c = _matColors[i];
            MeshRenderers[i].material.SetColor("_Color", new Color(c.r, c.g, c.b, alpha));
            MeshRenderers[i].receiveShadows = alpha >= 1f;
        }

        SkinnedMeshRenderer skinnedMeshRenderer = null;
        if (SkinnedMeshRenderers.Count > 0) {
            for (int i = 0; i < SkinnedMeshRenderers.Count; i++) {
                skinnedMeshRenderer = SkinnedMeshRenderers[i];
                if (skinnedMeshRenderer == null) {
                    continue;
                }
                skinnedMeshRenderer.receiveShadows = alpha >= 1f;

                if (skinnedMeshRenderer.material != null && i < _matColorsSkinned.Count) {
                    Color c = _matColorsSkinned[i];
                    skinnedMeshRenderer.material.SetColor("_Color", new Color(c.r, c.g, c.b, alpha));
                }
            }
        }
    }

    [ServerCallback]
    void Update() {
        // Engineer checks and progress run only on an active server; the RPCs below carry the
        // outcome to clients.
        if (!NetworkServer.active) {
            return;
        }

        if (_allDone) {
            return;
        } 
        CheckEngineers();
        // Death takes priority over progress: the building is abandoned even if progress was close
        // to TimeToBuild.
        if (_engineerDied) {
            Debug.Log("BuildingEngineering() ENGINEER DIED");
            RpcEngineerDied();
            _allDone = true;
            return;
        }

        if (Building == null || Building.BuildingStats == null) {
            return;
        }

        // _engineerApproached is never reset here, so progress keeps rising even if the engineer
        // later leaves range.
        if (_engineerApproached) {
            if (!buildingIndicActivated) {
                Building.RpcShowBuildingIndic(true);
                buildingIndicActivated = true;
            }
            _buildingProgress += Time.deltaTime;

        }
        
        // For TimeToBuild 5 at 50 frames per second, about 250 frames of deltaTime reach the
        // threshold; IsBuilt and _allDone are also set here so the server records completion
        // itself.
        if (_buildingProgress >= Building.BuildingStats.TimeToBuild) {
            Building.RpcShowBuildingIndic(false);
            RpcCompleteBuilding();
            Building.IsBuilt = true;
            _allDone = true;
        }
    }

    [ClientRpc]
    private void RpcEngineerDied() {
        // With an indicator, the building goes after half of TimeToBuild and this object after
        // twice it, for example 4 s and 16 s for TimeToBuild 8, so the coroutine on this object
        // finishes first.
        if (Building && Building.BuildingIndicator) {
            StartCoroutine(DestroyBuilding());
            Building.BuildingIndicator.FillBar.fillAmount = 0f;

            if (isServer) {
                Building.RpcShowBuildingIndic(false);
            }

            if (gameObject != null) {
                Destroy(gameObject, Building.BuildingStats.TimeToBuild * 2f);
            }

        }
        else {
            Destroy(gameObject, Building.BuildingStats.TimeToBuild / 2f);
        }

        _allDone = true;
    }

    /// <summary>
    /// Runs on this component, so it stops if this object is destroyed before the wait ends.
    /// </summary>
    private IEnumerator DestroyBuilding() {

        yield return new WaitForSeconds(Building.BuildingStats.TimeToBuild / 2f);
        Building.DestroyBuilding();
    }

    [ClientRpc]
    private void RpcCompleteBuilding() {
        // A completion that arrives after the engineer's death is ignored.
        if (!_engineerDied) {
            _allDone = true;
            Building.IsBuilt = true;

            if (_myNavMesh) {
                _myNavMesh.enabled = true;
            }
            ChangeAlpha(1f);
            _myCollider.enabled = true;
            Building.ShouldBeVisible(true);
          
            // The visual range is shown only when the building belongs to the local player's team.
            if (Building.VisualRange != null && Squad.playerInstance != null) {
                Building.VisualRange.gameObject.SetActive(Building.team == Squad.playerInstance.team);
            } 

            foreach (var support in SupportUnits) {
                if (support != null) {
                    support.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Finds this building's engineer and either marks it dead or, when it is within EngineerRange,
    /// starts consuming it and marks it approached.
    /// </summary>
    private void CheckEngineers() {
        if (Building == null || Building.BuildingStats == null) {
            return;
        }

        foreach (Engineer engineer in EngineerList) {
            if (engineer == null) {
                continue;
            }
            if (engineer.BuildingId == _myId) {
                if (!engineer.Character.isAlive || engineer.Character.health <= 0f) {
                    _engineerDied = true;
                    // Because the list changes during the loop, the break right after is required;
                    // continuing would throw on the next enumeration step.
                    EngineerList.Remove(engineer);
                    break;
                }
                float distance = Vector3.Distance(cachedTransform.position, engineer.cachedTransform.position);
                if (distance < Building.BuildingStats.EngineerRange) {
                    // Passing TimeToBuild makes the engineer vanish at about the time construction
                    // ends.
                    engineer.ConsumeEngineer(Building.BuildingStats.TimeToBuild, Building);
                    _engineerApproached = true;
                    break;

                }
            }
        }
    }
}
