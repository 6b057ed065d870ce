/*
 * A Bezier path builder for squadron trajectories that saves its control points and handles as
 * positions local to its transform, and its end rotations relative to that transform, then
 * rebuilds world-space paths from them. In the editor, Editor_Save captures the construction
 * objects and Editor_CreateConstructionElements recreates them; BuildPath produces a fresh path
 * that starts from a given real pose. It also keeps a follower list and a lifetime count of
 * registrations, which the match uses to spread contenders over trajectories.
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

public class GalaxySquadronMatchTrajectory : BezierPathBuilder
{
	[Serializable]
	public class SerializableHandleConstraint
	{
		[SerializeField]
		private int controlPointIndex;
		[SerializeField]
		private List<int> handlesIndex;
		public SerializableHandleConstraint(int controlPointIndex)
		{
			this.controlPointIndex = controlPointIndex;
			this.handlesIndex = new List<int>();
		}
		public void AddHandleIndex(int handleIndex)
		{
			this.handlesIndex.Add(handleIndex);
		}
	}
	/// <summary>
	/// Tie-breaker for the match's trajectory choice: None leaves ties unresolved, Closest and
	/// Furthest compare squared distance to the starting position.
	/// </summary>
	public enum ResearchOption
	{
		None,
		Closest,
		Furthest
	}
	/// <summary>
	/// Stored relative to this transform's rotation; GetControlPointWorldRotation turns them back
	/// into world rotations.
	/// </summary>
	[SerializeField]
	protected Quaternion initialRotation;
	[SerializeField]
	protected Quaternion finalRotation;
	/// <summary>
	/// Positions local to this transform; TransformPoint applies its position, rotation and scale
	/// when they are turned back into world positions.
	/// </summary>
	[SerializeField]
	protected List<Vector3> serializedControlPoints;
	[SerializeField]
	protected List<Vector3> serializedHandles;
	private List<IGalaxyEncounterEntity> followers = new List<IGalaxyEncounterEntity>();
	[SerializeField]
	protected bool displayAttackTrigger = true;
	[SerializeField, Range(0f, 1f)]
	protected float attackTrigger;
	/// <summary>
	/// Rises on each new registration and is never reduced by unregistering or clearing, so it
	/// counts registrations over this object's life.
	/// </summary>
	private int accumulatedFollowersCount;
	public float TrajectoryLength
	{
		get;
		private set;
	}
	public int FollowersCount
	{
		get
		{
			return this.followers.Count;
		}
	}
	public int AccumulatedFollowersCount
	{
		get
		{
			return this.accumulatedFollowersCount;
		}
	}
	public void RegisterFollower(IGalaxyEncounterEntity follower)
	{
		// A follower already present is not counted again.
		if (!this.followers.Contains(follower))
		{
			this.accumulatedFollowersCount++;
			this.followers.Add(follower);
		}
	}
	public void UnregisterFollower(IGalaxyEncounterEntity follower)
	{
		this.followers.Remove(follower);
	}
	public bool IsFollowerRegistered(IGalaxyEncounterEntity follower)
	{
		return this.followers.Contains(follower);
	}
	public void ClearFollowers()
	{
		this.followers.Clear();
	}
	/// <summary>
	/// Returns null with fewer than two saved points. Each call builds a new path and leaves
	/// BezierPath untouched.
	/// </summary>
	public Cyrotor.Math.BezierPathDetailed BuildPath(Vector3 realInitialPosition, Quaternion realInitialRotation)
	{
		if (this.serializedControlPoints == null || this.serializedControlPoints.Count < 2)
		{
			return null;
		}
		Cyrotor.Math.BezierPathDetailedInterpolation bezierPathDetailedInterpolation = new Cyrotor.Math.BezierPathDetailedInterpolation(0.4f);
		for (int i = 0; i < this.serializedControlPoints.Count; i++)
		{
			// Every saved point after the first takes the final rotation; the first point is
			// replaced by the real starting pose, so the path begins at the given position.
			Quaternion controlPointWorldRotation = this.GetControlPointWorldRotation(this.finalRotation);
			Vector3 vector = this.GetControlPointWorldPosition(this.serializedControlPoints[i]);
			if (i == 0)
			{
				vector = realInitialPosition;
				controlPointWorldRotation = realInitialRotation;
			}
			bezierPathDetailedInterpolation.AddControlPoint(vector, controlPointWorldRotation);
		}
		for (int j = 0; j < this.serializedHandles.Count; j++)
		{
			// Handles are written by index into the new path, in saved order.
			bezierPathDetailedInterpolation.Handles[j] = this.GetControlPointWorldPosition(this.serializedHandles[j]);
		}
		bezierPathDetailedInterpolation.SetConstructionParameters(this.precision, realInitialRotation, this.GetControlPointWorldRotation(this.finalRotation));
		bezierPathDetailedInterpolation.SetTurnSpeedConstraint(15f, 0.75f);
		bezierPathDetailedInterpolation.BuildCurve();
		return bezierPathDetailedInterpolation;
	}
	public void Editor_ClearConstructionElements()
	{
		this.controlPoints.Clear();
		this.handles.Clear();
	}
	public void Editor_Save()
	{
		if (this.controlPoints == null || this.controlPoints.Count == 0)
		{
			return;
		}
		// With a valid built path, the end rotations come from its first and last arcs, made
		// relative to this transform; otherwise from the local rotations of the first and last
		// control point objects.
		if (this.BezierPath != null && this.BezierPath.IsValid)
		{
			this.initialRotation = Quaternion.Inverse(base.transform.rotation) * this.BezierPath.GetArcByIndex(0).Rotation;
			this.finalRotation = Quaternion.Inverse(base.transform.rotation) * this.BezierPath.GetArcByIndex(this.BezierPath.GetArcsCount() - 1).Rotation;
		}
		else
		{
			this.initialRotation = this.controlPoints[0].localRotation;
			this.finalRotation = this.controlPoints[this.controlPoints.Count - 1].localRotation;
		}
		// Both saved lists are replaced, so the saved data matches the construction objects as
		// they are at save time.
		this.serializedControlPoints = new List<Vector3>(this.controlPoints.Count);
		for (int i = 0; i < this.controlPoints.Count; i++)
		{
			this.serializedControlPoints.Add(this.controlPoints[i].localPosition);
		}
		this.serializedHandles = new List<Vector3>(this.handles.Count);
		for (int j = 0; j < this.handles.Count; j++)
		{
			this.serializedHandles.Add(this.handles[j].localPosition);
		}
	}
	public void Editor_CreateConstructionElements()
	{
		// Runs only when no path exists yet; with no saved points it leaves an empty path.
		if (this.BezierPath != null)
		{
			return;
		}
		this.BezierPath = new Cyrotor.Math.BezierPathDetailedInterpolation(0.4f);
		if (this.serializedControlPoints == null)
		{
			return;
		}
		Quaternion initialWorldRotation = this.GetControlPointWorldRotation(this.initialRotation);
		Quaternion finalWorldRotation = this.GetControlPointWorldRotation(this.finalRotation);
		for (int i = 0; i < this.serializedControlPoints.Count; i++)
		{
			// As in BuildPath, only the first point uses the initial rotation.
			Quaternion rotation = finalWorldRotation;
			if (i == 0)
			{
				rotation = initialWorldRotation;
			}
			Vector3 controlPointWorldPosition = this.GetControlPointWorldPosition(this.serializedControlPoints[i]);
			this.CreateControlPointGameObject(controlPointWorldPosition, rotation);
			this.BezierPath.AddControlPoint(controlPointWorldPosition, rotation);
		}
		for (int j = 0; j < this.serializedHandles.Count; j++)
		{
			Vector3 handleWorldPosition = this.GetControlPointWorldPosition(this.serializedHandles[j]);
			this.CreateHandleGameObject(handleWorldPosition);
			this.BezierPath.Handles[j] = handleWorldPosition;
		}
		this.RefreshHandleConstraints();
		// The curve is built only once at least two control point objects exist.
		if (this.controlPoints.Count >= 2)
		{
			this.BezierPath.SetConstructionParameters(this.precision, initialWorldRotation, finalWorldRotation);
			this.BezierPath.BuildCurve();
		}
		this.RefreshTransformScale();
	}
	public Vector3 GetStartingPosition()
	{
		// Falls back to the transform's position when nothing is saved; GetBestTrajectory uses
		// this for its distance tie-break.
		if (this.serializedControlPoints == null || this.serializedControlPoints.Count == 0)
		{
			return base.transform.position;
		}
		return this.GetControlPointWorldPosition(this.serializedControlPoints[0]);
	}
	public Quaternion GetStartingRotation()
	{
		return GetControlPointWorldRotation(initialRotation);
	}
	
	protected override void RefreshTransformScale()
	{
		// Null entries, including destroyed objects, are skipped.
		for (int i = 0; i < this.controlPoints.Count; i++)
		{
			if (this.controlPoints[i] != null)
			{
				this.controlPoints[i].localScale = new Vector3(0.4f, 0.4f, 0.4f);
			}
		}
		for (int j = 0; j < this.handles.Count; j++)
		{
			if (this.handles[j] != null)
			{
				this.handles[j].localScale = new Vector3(0.3f, 0.3f, 0.3f);
			}
		}
	}
	protected override void RefreshTrajectory()
	{
		base.RefreshTrajectory();
		// TrajectoryLength keeps its last value when the path is missing or invalid.
		if (this.BezierPath != null && this.BezierPath.IsValid)
		{
			this.TrajectoryLength = this.BezierPath.CurveLength;
		}
	}
	private Vector3 GetControlPointWorldPosition(Vector3 controlPointLocalPosition)
	{
		return base.transform.TransformPoint(controlPointLocalPosition);
	}
	private Quaternion GetControlPointWorldRotation(Quaternion controlPointLocalRotation)
	{
		return base.transform.rotation * controlPointLocalRotation;
	}
}
