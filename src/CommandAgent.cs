using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

using CommandModule;

public class CommandAgent : NGNetworkBehaviour, ITeam
{
	/// <summary>
	/// Only the server adds to this list, in OnStartServer.
	/// </summary>
	internal static List<CommandAgent> allCommandAgentInstances = new List<CommandAgent>(12);

	public int maxAgents
	{ 
		get
		{
			CommandStat stat = CommandStat;
			// With no stat loaded yet, this falls back to one agent.
			return stat?stat.NumberOfAgents:1;
		}
	}

	private ITeam owner;

	private int _team = -1;

	/// <summary>MUST use this API instead of directly setting SyncVar cmdAgentName </summary>
    [SyncVar (hook="OnSetAgentName")] //No longer need (& banned) to do netId.valueChanged += OnValueChanged in start(); Assigning callback here instead
	public string commandAgentName = string.Empty;
	private Rigidbody rb;
	[SyncVar]
	public CommandModule.CommandManager.CommandTypes commandType;
	[SyncVar]
	public int commandLevel = -1;
	[SyncVar]
	public int commandRank = -1;

	[HideInInspector]
	internal CommandModule.CommandStat _commandLevelStat;
	[HideInInspector]
	internal CommandModule.CommandStat CommandStat {get {return _commandLevelStat;}}

	[SyncVar (hook="OnSetSquad")]
	public NetworkInstanceId squadId;
	public Squad squad;

   
    [SyncVar(hook ="OnSquadSlotChanged"), HideInInspector]
	public int squadSlot = -1;

	public int team 
	{
		get
		{
			// Without a squad this reports -1, the same value as the unset _team field.
			return squad? squad.team : -1;
		}
	}

    void Awake()
	{
		if (owner == null) owner = this.GetComponent<ITeam>();
        rb = this.GetComponent<Rigidbody>();
	}

	#region CommandAgentName
    void OnSetAgentName(string value)
    {
        commandAgentName = value;
        // The object's name follows the synced value on every client that runs the hook.
        name = value + "_CommandAgent";
    }

    [Command]
    public void CmdSetCommandAgentName(string value)
    {
        commandAgentName = value;
    }
    #endregion

	#region Squad
	public void OnSetSquad(NetworkInstanceId id)  //Hook from SyncVar, called on client (and server assigning value)
	{
		squadId = id;
		// On a host one object is both server and client, so the server lookup is tried first.
		GameObject squadGo = isServer ? NetworkServer.FindLocalObject (id) : ClientScene.FindLocalObject (id); //Identity is preserved on host as both server and client, so right now on host, the composite confusion gets resolved by just try find on server, then client.
		if (squadGo == null) //2 commandsagent currently affected 1 squad, only handle it as 1
			return;
		
		squad = squadGo.GetComponent<Squad> ();
		// The Contains check lets this hook run from several start callbacks without adding the
		// agent twice.
		if (!squad.commandAgents.Contains (this))
			squad.commandAgents.Add (this);

	}

	internal void OnSquadSlotChanged (int slot)
	{
		// A SyncVar hook must assign the field itself, or the local copy keeps its old value.
		squadSlot = slot;
	}
	[Command(channel = 0)]
	internal void CmdSetSlot (int slot)
	{
		squadSlot = slot;
	}

	#endregion

	#region MonoBehaviour

	void OnDestroy ()
	{
		// The agent leaves the shared team list, the agent list and its squad, so none keeps a destroyed entry.
		InterfaceInstances.teamInstances.Remove (this);
		allCommandAgentInstances.Remove (this);

		if (squad)
			squad.RemoveCommandAgent (this);
	}
	#endregion

	#region NetworkedMonoBehaviour
	public override void OnStartAuthority ()
	{
		base.OnStartAuthority();
		// A SyncVar hook does not fire on the side that set the value, so the squad is linked by
		// hand here and in OnStartClient and Start.
		if (squad == null && squadId != NetworkInstanceId.Invalid) OnSetSquad (squadId); //Call it even on master client (as host, or client)! Because SyncVar hook never gets called on either server or client that set it.
	}

	public override void OnStartClient ()
	{
		base.OnStartClient();
		if (squad == null && squadId != NetworkInstanceId.Invalid) OnSetSquad (squadId); //Call it even on master client (as host, or client)! Because SyncVar hook never gets called on either server or client that set it.
	}

	public override void OnStartServer ()
	{
		base.OnStartServer ();
		if (!allCommandAgentInstances.Contains (this))//Note: this won't work in LoadScene with NetworkManager, because start() is called on new scene before references are replace.
			allCommandAgentInstances.Add (this);
	}

    IEnumerator Start()
    {
		if (squad == null && squadId != NetworkInstanceId.Invalid) OnSetSquad (squadId); //Call it even on master client (as host, or client)! Because SyncVar hook never gets called on either server or client that set it.
		int count = 0;
		// Waits one frame at a time until the server has synced both rank and level; if they stay
		// at -1 the stat is never loaded.
		while (commandRank == -1 || commandLevel == -1)
		{
			count++;
			yield return null;
		}

		_commandLevelStat = CommandManager.GetCommandStats(commandType, commandLevel);
    }
    #endregion

	#region SyncVar setters
	public string NetworkcommandAgentName
	{
		get { return commandAgentName; }
		set
		{
			if (NetworkServer.localClientActive && !syncVarHookGuard)
			{
				syncVarHookGuard = true;
				OnSetAgentName(value);
				syncVarHookGuard = false;
			}
			SetSyncVar(value, ref commandAgentName, 1u);
		}
	}

	public CommandModule.CommandManager.CommandTypes NetworkcommandType
	{
		get { return commandType; }
		set { SetSyncVar(value, ref commandType, 2u); }
	}

	public int NetworkcommandLevel
	{
		get { return commandLevel; }
		set { SetSyncVar(value, ref commandLevel, 4u); }
	}

	public int NetworkcommandRank
	{
		get { return commandRank; }
		set { SetSyncVar(value, ref commandRank, 8u); }
	}

	public NetworkInstanceId NetworksquadId
	{
		get { return squadId; }
		set
		{
			if (NetworkServer.localClientActive && !syncVarHookGuard)
			{
				syncVarHookGuard = true;
				OnSetSquad(value);
				syncVarHookGuard = false;
			}
			SetSyncVar(value, ref squadId, 16u);
		}
	}

	public int NetworksquadSlot
	{
		get { return squadSlot; }
		set
		{
			if (NetworkServer.localClientActive && !syncVarHookGuard)
			{
				syncVarHookGuard = true;
				OnSquadSlotChanged(value);
				syncVarHookGuard = false;
			}
			SetSyncVar(value, ref squadSlot, 32u);
		}
	}
	#endregion
}
