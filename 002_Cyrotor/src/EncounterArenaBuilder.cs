/*
 * Scene component that holds one encounter arena definition and the trajectory builders belonging
 * to it. In Awake it finds the EncounterArenaManager among its parents, and DirectorController
 * forwards that manager's director, or null when no manager was found. Trajectory builders are
 * made as child GameObjects, and each new trajectory definition is named after the current builder
 * count.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Math;
using UnityEngine;

public class EncounterArenaBuilder : MonoBehaviour
{
	private EncounterArenaManager arenaManager;

	public DirectorController DirectorController
	{
		get
		{
			if (this.arenaManager != null)
			{
				return this.arenaManager.DirectorController;
			}
			return null;
		}
	}

	public EncounterArenaDefinition EncounterArenaDefinition { get; private set; }

	public List<TrajectoryBuilder> TrajectoryBuilders { get; private set; }

	public TrajectoryBuilder CurrentTrajectoryBuilder { get; private set; }
	
	public void SetDefinition(EncounterArenaDefinition definition)
	{
		this.EncounterArenaDefinition = definition;
		if (this.EncounterArenaDefinition == null)
		{
			return;
		}
	}

	private void Awake()
	{
		// Created in Awake because EncounterArenaManager.SelectArena passes this list to the
		// director right after adding the component.
		this.TrajectoryBuilders = new List<TrajectoryBuilder>();
		this.arenaManager = base.GetComponentInParent<EncounterArenaManager>();
	}

	private EncounterFlotillaTrajectoryDefinition CreateTrajectoryDefinition()
	{
		return new EncounterFlotillaTrajectoryDefinition
		{
			XmlSerializableName = "Trajectory" + this.TrajectoryBuilders.Count,
			BezierPath = new BezierPathDetailedInterpolation()
		};
	}

	private TrajectoryBuilder CreateTrajectoryBuilder(EncounterFlotillaTrajectoryDefinition trajectoryDefinition)
	{
		GameObject gameObject = new GameObject(trajectoryDefinition.Name);
		if (gameObject == null)
		{
			return null;
		}
		// Parenting under the arena object means destroying the arena also destroys its trajectory
		// objects.
		gameObject.transform.parent = base.transform;
		TrajectoryBuilder trajectoryBuilder = gameObject.AddComponent<TrajectoryBuilder>();
		if (trajectoryBuilder != null)
		{
			trajectoryBuilder.SetDefinition(trajectoryDefinition);
		}
		return trajectoryBuilder;
	}
}
