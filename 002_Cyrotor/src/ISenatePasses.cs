/*
 * Declares the senate and law processing passes. Each pass is a coroutine that takes a context and
 * a name and returns an IEnumerator.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
public interface ISenatePasses
{
  /// <summary>
  /// Only this pass is named for the server state; the others are client passes that run at turn
  /// begin or turn end.
  /// </summary>
  IEnumerator GameSererState_Turn_Ended_ActiveForcedLaws(string context, string name);

  IEnumerator GameClientState_Turn_End_CancelInvalidLaws(string context, string name);

  IEnumerator GameClientState_Turn_Begin_ProcessCompletedLaws(string context, string name);

  IEnumerator GameClientState_Turn_Begin_UpdateUnlockedLaws(string context, string name);

  IEnumerator GameClientState_Turn_Begin_UnlockPolitics(string context, string name);

  IEnumerator GameClientState_Turn_End_RefreshEmpirePoliticsSupport(string context, string name);

  IEnumerator GameClientState_Turn_End_CollectPoliticsUnlockTrends(string context, string name);

  IEnumerator GameClientState_Turn_End_UpdateGovernment(string context, string name);
}
