/*
 * The scene reference of DisableSelf, beside its main part.
 */
using UnityEngine;

public partial class DisableSelf
{
    public GameObject DisableTarget;
}
