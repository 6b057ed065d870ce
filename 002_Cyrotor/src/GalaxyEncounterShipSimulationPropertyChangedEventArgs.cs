/*
 * Event data for a simulation property change on a galaxy ship: the base class carries the entity,
 * property name, new value and delta, and this type also exposes the same ship through a typed
 * Ship property, so handlers need no cast.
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

public class GalaxyEncounterShipSimulationPropertyChangedEventArgs : GalaxyEncounterEntitySimulationPropertyChangedEventArgs
{
	public GalaxyEncounterShipSimulationPropertyChangedEventArgs(GalaxyEncounterShip ship, StaticString propertyName, float newValue, float deltaValue) : base(ship, propertyName, newValue, deltaValue)
	{
		this.Ship = ship;
	}
	public GalaxyEncounterShip Ship
	{
		get;
		private set;
	}
}
