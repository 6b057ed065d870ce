/*
 * Declares a static class whose only method, _Test, has an empty body and does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

public static class _OrderPolicyDebug
{
    public static void _Test()
    {
    }
}
