/*
 * Places the main camera each frame on an orbit around a followed transform, at a set yaw, tilt
 * and distance from a point raised by targetOffsetY. Start picks the target, defaulting to this
 * object, and Reset seeds the smoothed state. Update then eases the stored rotation, tilt,
 * distance and pivot toward their goals and writes the camera pose. The dampening set is chosen
 * each frame from ShootAI: shootDampening while it can shoot its target, idleDampening otherwise.
 */
using System;
using UnityEngine;

/// <summary>
/// Camera that follows one single squad.
/// </summary>
public class SquadCamera : NGBehaviour
{
	/// <summary>
	/// Set in Start; OnDestroy clears it only if it still points to this object, so a later
	/// camera's registration survives.
	/// </summary>
	public static SquadCamera instance;

	[NonSerialized]
	public Transform target;
	[Tooltip("Target height offset")]
	public float targetOffsetY = 1.0f;

	private Transform cameraTransform;
	private ShootAI shootAI;

	[Tooltip("Camera rotation")]
	public float rotation = 0.0f;
	[Tooltip("Camera tilt")]
	public float tilt = 15.0f;
	[Tooltip("Camera distance")]
	public float distance = 4.0f;

	[Tooltip("Camera movement smoothing")]
	public bool smoothing = true;

	[Tooltip("Dampening applied to camera movement while idling")]
	public Dampening idleDampening = new Dampening(5.0f, 5.0f, 5.0f, 10);
	[Tooltip("Dampening applied to camera movement while moving")]
	public Dampening moveDampening = new Dampening(4.0f, 2.0f, 2.0f, 10);
	[Tooltip("Dampening applied to camera movement while shooting")]
	public Dampening shootDampening = new Dampening(1.5f, 2.0f, 2.0f, 5);

	[Tooltip("How much does drag length increase camera speed")]
	public float dragRotationMultiplier = 4.0f;
	[Tooltip("Drag length is by maximum (from edge to edge) 1.0f. This multiplier multiplies that value.")]
	public float dragLengthMultiplier = 2;

	[Serializable]
	public struct Dampening
	{
		public float rotationDampening;
		public float tiltDampening;
		public float distanceDampening;
		public float moveDampening;

		public Dampening(float rotation, float tilt, float distance, float move)
		{
			rotationDampening = rotation;
			tiltDampening = tilt;
			distanceDampening = distance;
			moveDampening = move;
		}
	}

	void Start()
	{
		instance = this;
		cameraTransform = Camera.main.transform;
		shootAI = GetComponent<ShootAI>();

		if (target == null)
		{
			target = cachedTransform;
		}

		Reset();
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// Smoothed values carried between frames; Update lerps from these, not from the camera
	/// transform, and stores its result back here.
	/// </summary>
	private float _currentRotation = 0;
	private float _currentTilt = 45;
	private float _currentDistance = 5;
	private void Reset()
	{
		// With a target, yaw starts from the target's heading rather than from the rotation field.
		_currentRotation = !target ? rotation : target.rotation.eulerAngles.y;
		_currentTilt = tilt;
		_currentDistance = distance;

		// Reset puts the followed point on the target, so the first Update doesn't
		// sweep in from the origin.
		_currentPosition = Vector3.zero;

		if(target)
		{
			_currentPosition += target.position;
		}
		else
		{
			_currentPosition += cachedTransform.position;
		}

		_currentPosition.y += targetOffsetY;
	}

	private Vector3 _currentPosition = new Vector3(0, 0, 0);
	void Update()
	{
		float targetRotation;
		if (target)
		{
			targetRotation = target.rotation.eulerAngles.y;
		}
		else
		{
			targetRotation = rotation;
		}

		Vector3 targetPosition = !target ? cachedTransform.position : target.position;
		targetPosition.y += targetOffsetY;

		float targetTilt = tilt;
		float targetDistance = distance;

		float deltaTime = Time.deltaTime;

		Dampening dampening;
		if(shootAI && shootAI.canShootTarget)
		{
			dampening = shootDampening;
		}
		else
		{
			dampening = idleDampening;
		}

		if (smoothing)
		{
			// Each lerp closes the fraction deltaTime × dampening of the remaining gap, and t is
			// clamped to 1: at 60 fps with rotationDampening 5 about 8% is covered per frame,
			// while a frame longer than 0.2 s snaps straight to the goal.
			targetRotation = Mathf.LerpAngle(_currentRotation, targetRotation, deltaTime * dampening.rotationDampening);
			targetTilt = Mathf.LerpAngle(_currentTilt, targetTilt, deltaTime * dampening.tiltDampening);
			targetDistance = Mathf.Lerp(_currentDistance, targetDistance, deltaTime * dampening.distanceDampening);
			targetPosition = Vector3.Lerp(_currentPosition, targetPosition, deltaTime * dampening.moveDampening);
		}

		Quaternion rot = Quaternion.Euler(targetTilt, targetRotation, 0);
		// Offset behind the pivot along the rotated view axis: tilt 15, yaw 0 and distance 4 give
		// about (0, 1.04, -3.86), so the camera sits above and behind, looking down at the pivot.
		Vector3 pos = rot * (new Vector3(0, 0, -targetDistance));
		pos += targetPosition;

		_currentRotation = targetRotation;
		_currentTilt = targetTilt;
		_currentDistance = targetDistance;
		_currentPosition = targetPosition;

		cameraTransform.position = pos;
		cameraTransform.rotation = rot;
	}
}
