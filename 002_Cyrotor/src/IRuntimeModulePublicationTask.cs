/*
 * Extends IRuntimeModuleTask with processed and total byte counters, change notes, the Steam UGC
 * item update status and the module being published.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Runtime;
using UnityEngine;
public interface IRuntimeModulePublicationTask : IRuntimeModuleTask
{
  ulong BytesProcessed { get; }

  ulong BytesTotal { get; }

  string ChangeNotes { get; }

  SteamUGC.EItemUpdateStatus ItemUpdateStatus { get; }

  RuntimeModuleEx RuntimeModule { get; }
}
