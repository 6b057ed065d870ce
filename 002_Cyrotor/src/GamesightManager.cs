/*
 * Turns on Gamesight conversion tracking for the current Steam user once the base services are
 * bound. With no API key or no Steam user ID it stops early and registers no IGamesightService.
 * Otherwise it configures the tracker, marks the conversion and then registers itself.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Gamesight;
using UnityEngine;
using Cyrotor;
using Cyrotor.Interop.Steamworks;


[RequireComponent(typeof(GamesightTrack))]
public class GamesightManager : Manager, IGamesightService
{
    [SerializeField]
    private string apiKey;

    public override IEnumerator BindServices()
    {
        yield return base.BindServices();

        if (string.IsNullOrEmpty(this.apiKey))
        {
            Diagnostics.LogError("Gamesight API Key is invalid");
            yield break;
        }
        
        // A missing Steam user and a zero ID are handled alike.
        if (SteamAPI.SteamUser == null || SteamAPI.SteamUser.SteamID == SteamID.Zero)
        {
            Diagnostics.Log("Disabling GamesightManager since no steam id has been found");
            yield break;
        }
        
        GamesightTrack.SetVerboseLogs(true);
        GamesightTrack.SetApiKey(this.apiKey);
        // The Steam ID as text serves as the tracked user ID.
        GamesightTrack.SetUserId(SteamAPI.SteamUser.SteamID.ToString());
        GamesightTrack.MarkConversion();
        Services.AddService<IGamesightService>(this);
    }
}
