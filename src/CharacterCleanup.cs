/*
 * Sinks and removes a body: Start destroys any held weapon and sets a four-second wait;
 * FixedUpdate then disables the navigation agent and lowers the bone root each physics step until
 * a depth target is passed, then destroys the object.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using Random = UnityEngine.Random;
using AI;

public partial class CharacterCleanup : MonoBehaviour
{
    #region Variables
    internal Transform boneRoot;
    private float timer; // added delay
    private static float waitingTime = 4.0f;
    private bool waiting = true;
    private bool removing = false;

    private static float sinkingSpeed = 0.002f;
    private float sinkingDistance = 0f;
    private static float sinkingTarget = 0.2f;
    private Vector3 originalPosition;
    #endregion

    #region MonoBehaviour
    private void Start()
    {
        if (this == null || boneRoot == null)
            return;

        // Level-time deadline checked by FixedUpdate, about 4 seconds after Start.
        timer = Time.timeSinceLevelLoad + waitingTime;
        WeaponIK weapon = this.GetComponent<WeaponIK>();
        if (weapon != null)
            Destroy(weapon.weapon.gameObject);
    }

    private void FixedUpdate()
    {
        if (this != null && boneRoot != null)
        {
            if (waiting)
            {
                if (timer < Time.timeSinceLevelLoad)
                {
                    waiting = false;
                    originalPosition = boneRoot.position;
                    this.GetComponent<NavMeshAgent>().enabled = false;
                }
            }
            else
            {
                MoveUnitDown();
            }
        }
    }
    #endregion

    #region Internal
    protected void MoveUnitDown()
    {
        if (boneRoot != null)
        {
            // Each step adds 0.002 and moves by the running total, so sinking speeds up: after
            // about 100 steps the total passes 0.2, with the bone root roughly 10 units down.
            sinkingDistance += sinkingSpeed;
            boneRoot.position += (Vector3.down * sinkingDistance);
            if (sinkingDistance > sinkingTarget)
            {
                RemoveUnit();
            }
        }
    }

    protected void RemoveUnit()
    {
        // Destroy takes effect at frame end, so this flag keeps later physics steps from calling
        // it again.
        if (removing)
            return;

        removing = true;
        if (this.gameObject != null)
        {
            Destroy(gameObject);
        }
    }
    #endregion
}
