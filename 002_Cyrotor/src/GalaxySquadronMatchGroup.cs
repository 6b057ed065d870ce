/*
 * Holds the entities on one side of a squadron match, with the group's GUID and role fixed at
 * construction. Entities are kept once each in registration order, and the list is handed to the
 * match directly for lookups by GUID. Dispose empties the list.
 */
using AI;
using Cyrotor.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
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

public class GalaxySquadronMatchGroup : IDisposable
{
	private List<IGalaxyEncounterEntity> involvedEntities = new List<IGalaxyEncounterEntity>();
	private bool disposed;
	public bool IsValid
	{
		get
		{
			return this.involvedEntities.Count > 0;
		}
	}
	public List<IGalaxyEncounterEntity> InvolvedEntities
	{
		get
		{
			return this.involvedEntities;
		}
	}
	public GameEntityGUID GroupEncounterGUID
	{
		get;
		private set;
	}
	public SquadronMatchGroup.GroupRole Role
	{
		get;
		private set;
	}
	public GalaxySquadronMatchGroup(GameEntityGUID groupEncounterGUID, SquadronMatchGroup.GroupRole role)
	{
		this.GroupEncounterGUID = groupEncounterGUID;
		this.Role = role;
	}
	public void Dispose()
	{
		this.Dispose(true);
	}
	/// <summary>
	/// Average of the members' positions, e.g. (0,0,0) and (4,0,2) give (2,0,1). An empty group
	/// divides by zero, giving NaN components; IsValid tells whether there is any member.
	/// </summary>
	public Vector3 GetPosition()
	{
		Vector3 zero = Vector3.zero;
		for (int i = 0; i < this.involvedEntities.Count; i++)
		{
			zero += this.involvedEntities[i].Position;
		}
		zero /= this.involvedEntities.Count;
		return zero;
	}
	public bool ContainsEntity(GameEntityGUID entityGUID)
	{
		for (int i = 0; i < this.involvedEntities.Count; i++)
		{
			if (this.involvedEntities[i].EncounterEntityGUID == entityGUID)
			{
				return true;
			}
		}
		return false;
	}
	public void RegisterEntity(IGalaxyEncounterEntity entity)
	{
		if (entity == null)
		{
			return;
		}
		// Duplicates are ignored, compared by the list's default equality.
		if (!this.involvedEntities.Contains(entity))
		{
			this.involvedEntities.Add(entity);
		}
	}
	public void UnregisterEntity(IGalaxyEncounterEntity entity)
	{
		if (entity == null)
		{
			return;
		}
		this.involvedEntities.Remove(entity);
	}
	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		// disposed is set only when disposing is true; the public Dispose always passes true.
		if (disposing)
		{
			this.involvedEntities.Clear();
			this.disposed = true;
		}
	}
}
