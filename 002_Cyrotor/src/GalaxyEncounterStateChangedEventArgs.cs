/*
 * Event data for a galaxy encounter moving from one state to another, carrying the encounter with
 * its previous and new states. All three values are set once by the constructor, and the private
 * setters keep handlers from changing them.
 */
using AI;
using Cyrotor.Xml;
using System;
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

public class GalaxyEncounterStateChangedEventArgs : EventArgs
{
	public GalaxyEncounterStateChangedEventArgs(GalaxyEncounter galaxyEncounter, GalaxyEncounter.GalaxyEncounterState previousState, GalaxyEncounter.GalaxyEncounterState newState)
	{
		this.GalaxyEncounter = galaxyEncounter;
		this.PreviousState = previousState;
		this.NewState = newState;
	}
	public GalaxyEncounter GalaxyEncounter
	{
		get;
		private set;
	}
	public GalaxyEncounter.GalaxyEncounterState PreviousState
	{
		get;
		private set;
	}
	public GalaxyEncounter.GalaxyEncounterState NewState
	{
		get;
		private set;
	}
}
