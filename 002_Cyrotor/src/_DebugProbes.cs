/*
 * Provides one entry point that ignores its system and count and always throws
 * InvalidOperationException, so every call fails.
 */
using System;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Profiling;

public static class _DebugProbes
{
    public static void AddProbeToSystem(ColonizedStarSystem colonizedStarSystem, int count)
    {
        throw new InvalidOperationException();
    }
}
