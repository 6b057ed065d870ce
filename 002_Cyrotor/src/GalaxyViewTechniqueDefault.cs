/*
 * A GalaxyViewTechnique subclass that adds nothing to its base class.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;

using UnityEngine;

public class GalaxyViewTechniqueDefault : GalaxyViewTechnique
{
}
