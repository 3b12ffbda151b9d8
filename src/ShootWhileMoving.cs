/*
 * Lets a character fire while walking. Whenever its navigation agent moves, turning towards the
 * target is switched off. On the authority side, the target counts as locked only while it lies
 * within fov degrees of the weapon's forward direction. Start caches the character's shooting AI
 * and its original rotate setting, which Update restores when the character stops.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ShootWhileMoving : NGNetworkBehaviour {

    public Character character;
    public ShootAI shootAI;
    private bool originalState;
    public float fov = 70f;
    // Use this for initialization
    void Start () {
        if(character){
            shootAI = character.shootAI;
            // Saved so Update can restore the inspector setting after movement ends; false when
            // there is no shooting AI.
            originalState = shootAI != null && shootAI.rotateTowardsTarget;
        }
	}
	
	// Update is called once per frame
	void Update () {
        if (!character || !character.isAlive) return;
        if (!shootAI) return;
        if (character.navAgent)
        {
            if (character.navAgent.velocity.magnitude > 0)
            {
                shootAI.rotateTowardsTarget = false;
            }
            else
            {
                shootAI.rotateTowardsTarget = originalState;
            }
        }
        if(hasAuthority){
            UpdateTargetLock ();
        }
    }

    void UpdateTargetLock(){
        if (shootAI.hasTarget && character._weapon) {
            if (character.navAgent && character.navAgent.velocity.magnitude > 0) {
                // The target is moved into weapon space and flattened, so only the horizontal
                // angle counts. With fov 70, a target 60 degrees off-axis locks and one at 80 does
                // not. While standing still, the lock is left unchanged.
                Vector3 localpos = character._weapon.cachedTransform.InverseTransformPoint(shootAI.currentTarget.transform.position);
                localpos.y = 0;
                float angle = Vector3.Angle (Vector3.forward, localpos);
                if(angle < fov){
                    shootAI.targetLocked = true;
                }else{
                    shootAI.targetLocked = false;
                }
            }
        } else {
            shootAI.targetLocked = true;
        }
    }

    void UNetVersion () // dummy function to get rid of "warning CS0108" when overriding
    {
    }

    public override bool OnSerialize (NetworkWriter writer, bool forceAll)
    {
        bool dirty = new bool ();
        bool retval = base.OnSerialize (writer, forceAll);
        return dirty | retval;
    }

    public override void OnDeserialize (NetworkReader reader, bool initialState)
    {
        base.OnDeserialize (reader, initialState);
    }
}
