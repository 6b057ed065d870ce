/*
 * Declares an empty static class with no members or behaviour.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public static class _DebugElections
{
}
