/*
 * Keeps one static reference per team to its headquarters so other code can find a side's or its
 * opponent's HQ by team number. Starting registers the HQ and tints its renderers, and destroying
 * clears the slot. The server-only launch passes target, flight time and explosion callback to the
 * artillery platform. Death plays victory or defeat for the local player, then hides the visuals.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
public class Building_HQ : Building
{
    public static Building_HQ team0;
    public static Building_HQ team1;
    public static Building_HQ GetTeam(int team)
    {
        // Any team other than team0's gets team1, which may be null; team0 itself must be set or
        // this throws.
        return team0.team == team ? team0 : team1;
    }
    public static Building_HQ GetOpponent(int team)
    {
        return team0.team != team ? team0 : team1;
    }

    [Header("Artillery")]
    public HQArtilleryPlatform ArtilleryPlatofrm;

    protected override void OnStart()
    {
        base.OnStart();

        if (team == 0)
            team0 = this;
        else if (team == 1)
        {
            // Team 1's HQ removes itself without registering, so team1 stays null and
            // GetOpponent(0) returns null.
            if (MatchManager.IsAssassinationMission)
            {
                Destroy(gameObject);
                return;
            }

            team1 = this;
        }

        var rens = GetComponentsInChildren<Renderer>(true);

        foreach (var ren in rens)
        {
            // Testing sharedMaterial first means .material, which makes a per-renderer copy, is
            // only used on renderers that take a team colour.
            if (!ren.sharedMaterial.HasProperty("_TeamColor"))
                continue;

            var mat = ren.material;
            mat.SetColor("_TeamColor", MatchManager.GetTeamColor(team));
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (team == 0)
            team0 = null;
        else if (team == 1)
            team1 = null;
    }

    [Server]
    internal void InitiateMissileLaunch(GameObject missileTarget, Action<Vector3> explosion)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Building_HQ::InitiateMissileLaunch(UnityEngine.GameObject,System.Action`1<UnityEngine.Vector3>)' called on client");
            return;
        }

        if (missileTarget == null || ArtilleryPlatofrm == null)
            return;

        // Falls back to a 2-second flight when no stats are assigned.
        var time = BuildingStats == null ? 2f : BuildingStats.ArtilleryProjectileFlyTime;

        ArtilleryPlatofrm.InitiateMissileLaunch(missileTarget, time, explosion);
    }

    protected override void OnDeath()
    {
        // If the HQ that died is not on the local player's team, that player has won.
        if (team != Squad.playerInstance.team)
        {
            if (AudioManager.instance)
            {
                var clip = AudioManager.instance.GetVictorySoundClip();

                if (clip)
                    AudioManager.instance.PlayOneShot(clip, AudioManager.instance.audioListener.transform);
            }
        }
        else
        {
            if (AudioManager.instance)
            {
                var clip = AudioManager.instance.GetDefeatSoundClip();

                if (clip)
                    AudioManager.instance.PlayOneShot(clip, AudioManager.instance.audioListener.transform);
            }
        }

        base.OnDeath();

        ToolKit.SetActive(Visuals, false);
    }
}
