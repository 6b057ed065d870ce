/*
 * Event data for a battle card holder docking or undocking: the holder, whether it is now docked,
 * its docking role, the holder it docks with, the dock's initial position and the match's GUID.
 * Every value is set once by the constructor and cannot change afterwards.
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

public class GuiBattleCardHolderDockedEventArgs : EventArgs
{
	public GuiBattleCardHolderDockedEventArgs(IGuiBattleCardHolder entity, bool docked, GuiBattleCardHolderDockingRole role, IGuiBattleCardHolder dockHolder, Vector3 dockInitialPosition, GameEntityGUID matchGUID)
	{
		this.Entity = entity;
		this.Docked = docked;
		this.DockHolder = dockHolder;
		this.Role = role;
		this.DockInitialPosition = dockInitialPosition;
		this.MatchGUID = matchGUID;
	}
	public IGuiBattleCardHolder Entity
	{
		get;
		private set;
	}
	/// <summary>
	/// True when the holder has docked, false when it has undocked.
	/// </summary>
	public bool Docked
	{
		get;
		private set;
	}
	public IGuiBattleCardHolder DockHolder
	{
		get;
		private set;
	}
	public GuiBattleCardHolderDockingRole Role
	{
		get;
		private set;
	}
	public Vector3 DockInitialPosition
	{
		get;
		private set;
	}
	public GameEntityGUID MatchGUID
	{
		get;
		private set;
	}
}
