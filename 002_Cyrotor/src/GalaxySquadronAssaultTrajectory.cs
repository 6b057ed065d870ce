/*
 * A match trajectory that also holds a serialized reference to a ship section visual; it adds no
 * behavior of its own, so all path logic is inherited from the match trajectory.
 */
using AI;
using Cyrotor.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using AI;
using Cyrotor.Serialization;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Game;
using Cyrotor.Unity;
using Corale.Colore.Razer;
using Corale.Colore.Razer.Keyboard;
using Corale.Colore.Core;
using Corale.Colore.Razer.Keypad;
using Cyrotor.IO;
using Cyrotor.Unity.Serialization;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GalaxySquadronAssaultTrajectory : GalaxySquadronMatchTrajectory
{
	[SerializeField]
	protected GalaxyModuleShipSection sectionToAttack;
}
