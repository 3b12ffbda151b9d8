/*
 * Waits for the local Squad instance, then, for the player on team 1, mirrors this object's scale
 * and negates its rotation on the chosen axes. While cameras render, it also reverses triangle
 * culling when Y is mirrored.
 */
using System.Collections;
using UnityEngine;
using Vectrosity;

public class FlipOnClient : NGBehaviour
{
    public bool flipX = false;
    public bool flipY = false;
    public bool flipZ = false;
    public bool flipRotationX = false;
    public bool flipRotationY = false;
    public bool flipRotationZ = false;

    private int clientTeam = -1;

    private IEnumerator Start()
    {
        yield return new WaitUntil(() => Squad.playerInstance != null);

        clientTeam = Squad.playerInstance.team;

        // These static events fire for every camera, so the culling switch wraps each render.
        // OnDestroy unsubscribes so the events no longer point at this object.
        Camera.onPreRender += PreRender;
        Camera.onPostRender += PostRender;

        if (clientTeam == 1)
        {
            if (flipX || flipY || flipZ)
            {
                var scale = cachedTransform.localScale;

                scale.x = flipX ? scale.x * -1 : scale.x;
                scale.y = flipY ? scale.y * -1 : scale.y;
                scale.z = flipZ ? scale.z * -1 : scale.z;

                cachedTransform.localScale = scale;
            }

            if (flipRotationX || flipRotationY || flipRotationZ)
            {
                var rotation = cachedTransform.rotation.eulerAngles;

                // Negates each chosen Euler angle, e.g. a Y rotation of 30 becomes -30 degrees.
                rotation.x = flipRotationX ? rotation.x * -1 : rotation.x;
                rotation.y = flipRotationY ? rotation.y * -1 : rotation.y;
                rotation.z = flipRotationZ ? rotation.z * -1 : rotation.z;

                cachedTransform.rotation = Quaternion.Euler(rotation);
            }
        }
    }

    private void OnDestroy()
    {
        Camera.onPreRender -= PreRender;
        Camera.onPostRender -= PostRender;
    }

    private void PreRender(Camera cam)
    {
        // Mirroring one axis reverses triangle winding, so without inverted culling the mesh would
        // show its back faces.
        if (flipY && clientTeam == 1)
            GL.invertCulling = true;
    }

    private void PostRender(Camera cam)
    {
        if (flipY && clientTeam == 1)
            GL.invertCulling = false;
    }
}
