/*
 * Disables the Animator when an animation event calls PrintEvent; anim is assigned in Start, so
 * PrintEvent needs Start to have run.
 */
using UnityEngine;

public class AnimationEvent : MonoBehaviour
{
    private Animator anim;

    // Use this for initialization
    void Start()
    {
        anim = GetComponent<Animator>();
    }

    public void PrintEvent()
    {
      
     anim.enabled = false;
    }
}
