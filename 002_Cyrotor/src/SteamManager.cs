using System;
using Cyrotor.Unity.Steam;

/// <summary>
/// Adds no members; all behaviour comes from the Cyrotor Steam manager base class.
/// </summary>
[Serializable]
public class SteamManager : Cyrotor.Unity.Steam.SteamManager
{
}
