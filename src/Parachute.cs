/*
 * Drops a character by parachute. Start picks a start point at startHeight, offset sideways by
 * Gaussian random amounts. It also picks an end point on the ground (y 0) below the character.
 * Each frame the parachute spins in yaw and sways in pitch and roll. It advances a progress value
 * at 1/fallTime per second and moves the parent along a smoothstepped path between the two points.
 * When progress passes 1, the parent is placed at y 0 and the parachute is destroyed. Only a
 * client with authority over the character moves it.
 */
using UnityEngine;
using UnityEngine.Networking;

public partial class Parachute : NGNetworkBehaviour {

    #region Variables
    public float startHeight=260;
	public float fallTime=2;

    public float yawSpeed = 5;

    public float pitchSpeed = .5f;
    public float rollSpeed = .5f;

    public float pitchAmount = 5f;
    public float rollAmount = 5f;

    private float _currentYaw;
    private float _currentPitch;
    private float _currentRoll;

    internal Character parent;

    private float step;
    private Vector3 endPos, startPos;
    /// <summary>
    /// Progress per second. A fallTime of 2 gives 0.5, so the drop takes 2 seconds.
    /// </summary>
    private float fallSpeed
    {
        get { return 1f / fallTime; }
    }
    #endregion

    void Start()
    {
        if(parent)
        {
            // Only the character's horizontal position is kept. The height is replaced for both
            // the end point and the start point.
            endPos = parent.cachedTransform.position;
            endPos.y = 0;

            startPos = parent.cachedTransform.position;
            startPos.y = startHeight;
            startPos.x += ToolKit.GaussianRandom(0, 100);
            startPos.z += ToolKit.GaussianRandom(0, 100);

            step = 0;
            // Puts the character at the top immediately, before the first Update.
            UpdateParent(startPos);
        }
    }

    void Update () {
		_currentYaw += Time.deltaTime * yawSpeed;
		// Keeps the yaw within 0 to 360 degrees.
		if (_currentYaw > 360) 
		{
			_currentYaw -= 360;
		}

        // Pitch and roll oscillate within plus or minus pitchAmount and rollAmount.
        _currentPitch = Mathf.Sin(Time.time * pitchSpeed) * pitchAmount;
        _currentRoll = Mathf.Cos(Time.time * rollSpeed) * rollAmount;

        cachedTransform.rotation = Quaternion.Euler(_currentPitch,_currentYaw, _currentRoll);

        step += Time.deltaTime * fallSpeed;

        // SmoothStep eases in and out. A step of 0.25 gives 0.15625 of the way down, and a step of
        // 0.5 gives exactly halfway.
        Vector3 destinationPosition = Vector3.Lerp(startPos, endPos, Mathf.SmoothStep(0, 1,  step));
        if (step > 1)
        {
            // Destroy takes effect at the end of the frame, so the UpdateParent call below still
            // places the character on the ground.
            destinationPosition.y = 0f;
            Destroy(gameObject);
        }
        
        UpdateParent(destinationPosition);
    }

    #region Member Methods
    void UpdateParent(Vector3 pos)
    {
        // Without a parent, or without authority over it, the parachute only animates itself.
        if (parent == null || !parent.hasAuthority)
            return;

        parent.cachedTransform.position = pos;
        if (parent.navAgent != null) {
            // Warp moves the NavMeshAgent as well, so the agent's position matches the one set on
            // the transform.
            parent.navAgent.Warp(pos);
        }
    }
    #endregion
    #region Networking
    void UNetVersion()
    {
    }

    #region Send-Write
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // This behaviour writes no sync variables of its own, so only the base result decides
        // whether anything was written.
        bool wroteSyncVarDirty = false;

        bool retVal = base.OnSerialize(writer, forceAll);

        return wroteSyncVarDirty || retVal;
    }
    #endregion

    #region Recieve-Read
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {

        base.OnDeserialize(reader, initialState);
    }
    #endregion
    #endregion
}
