/*
 * Links a unit to the building it constructs and removes the unit once it is consumed. BuildingId
 * is copied from the unit's squad in OnEnable, or polled in Update until a squad exists.
 * BuildingEngineering matches this id against its own and calls ConsumeEngineer, which plays the
 * building animation and, after the build time, hides the unit, schedules its destruction and
 * removes it from the shared list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using DalmeVia.Framework.Core;

public class Engineer : NGNetworkBehaviour {

    private Character _myself;

    public Character Character {
        get { return _myself; }
    }

    [SyncVar] public int BuildingId;
    bool _checkedId = false;

    Animator _animator;

    void OnEnable() {
        _myself = GetComponent<Character>();
        _animator = GetComponent<Animator>();

        if (_myself.squad != null) {
            BuildingId = _myself.squad.BuildingId;
            _checkedId = true;
        }
        
    }

    void Update() {
        if (_myself.health <= 0f) {
            _animator.SetBool("Died", true);
        }

        if (_checkedId) {
            return;
        }

        if (_myself.squad != null) {
            BuildingId = _myself.squad.BuildingId;
            _checkedId = true;
        }

    }

    public void ConsumeEngineer(float time, Building building) {
        if (building.health >= 0f) {
             _animator.SetBool("IsBuilding", true);

             StartCoroutine(WaitToConsume(time));
        }
    }

    public IEnumerator WaitToConsume(float time) {
        yield return new WaitForSeconds(time);
        _myself.VisualObject.SetActive(false);
        Destroy(gameObject, time / 2);
        BuildingEngineering.EngineerList.Remove(this);
    }
}
