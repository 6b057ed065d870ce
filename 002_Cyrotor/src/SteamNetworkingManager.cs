using System;
using Cyrotor.Unity.Steam;

/// <summary>
/// Adds no members; all behaviour comes from the Cyrotor Steam networking manager base class.
/// </summary>
[Serializable]
public class SteamNetworkingManager : Cyrotor.Unity.Steam.SteamNetworkingManager
{
}
