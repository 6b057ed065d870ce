/*
 * Declares an empty global-namespace class that adds nothing to the Cyrotor.Unity.Gui.GuiBehaviour
 * it derives from.
 */
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;

using UnityEngine;
using UnityEngine.UI;

public class GuiBehaviour : Cyrotor.Unity.Gui.GuiBehaviour
{
}
