/*
 * Unity component that presents a flotilla trajectory definition as an encounter entity and camera
 * target, and draws its Bezier path. SetDefinition stores the definition and hands its path to a
 * BezierPathBuilder, which it adds to the same object the first time one is needed. Position,
 * rotation, validity and the pose at a given time all come from AssignedEntity when it is set.
 * Without it they fall back to the origin, the identity rotation or valid, and the setters ignore
 * their input. Update forwards a selected control point's movement to the path builder and
 * refreshes the drawn trajectory every frame.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Math;
using UnityEngine;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.View;

public class TrajectoryBuilder : MonoBehaviour, ICameraTarget, IEncounterEntityWithPositionAtTime
{
	private EncounterArenaManager arenaManager;
	private BezierPathBuilder bezierPathBuilder;
	private Transform selectedControlPoint;
	private Vector3 selectedControlPointLastPosition;

	public double CursorCurrentTime
	{
		get
		{
			// The arena manager is looked up once, in Awake; without one the cursor time reads 0.
			if (this.arenaManager != null)
			{
				return this.arenaManager.CursorCurrentTime;
			}
			return 0;
		}
	}

	public GalaxyEncounterEntity_Debug AssignedEntity { get; set; }

	public EncounterFlotillaTrajectoryDefinition TrajectoryDefinition { get; private set; }

	public Cyrotor.Math.BezierPathDetailedInterpolation BezierPath
	{
		get
		{
			if (this.TrajectoryDefinition != null)
			{
				return this.TrajectoryDefinition.BezierPath;
			}
			return null;
		}
	}

	public StaticString Name
	{
		get
		{
			if (this.TrajectoryDefinition != null)
			{
				return this.TrajectoryDefinition.Name;
			}
			return null;
		}
	}

	public Vector3 Position
	{
		get
		{
			if (this.AssignedEntity != null)
			{
				return this.AssignedEntity.Position;
			}
			return Vector3.zero;
		}
		set
		{
		}
	}

	public Quaternion Rotation
	{
		get
		{
			if (this.AssignedEntity != null)
			{
				return this.AssignedEntity.Rotation;
			}
			return Quaternion.identity;
		}
		set
		{
		}
	}

	public bool CanOccludeCameraVision
	{
		get
		{
			return false;
		}
	}

	public Bounds LocalBounds { get; set; }

	public GameEntityGUID OcclusionGUID
	{
		get
		{
			return GameEntityGUID.Zero;
		}
	}

	public bool CanPositionBeAnticipatedByDirector
	{
		get
		{
			return true;
		}
	}

	public void SetUsedByDirector(bool used)
	{
	}

	/// <summary>
	/// With no assigned entity the builder counts as valid.
	/// </summary>
	public bool IsValid()
	{
		if (this.AssignedEntity == null)
		{
			return true;
		}
		return this.AssignedEntity.IsValid();
	}

	public bool IsValidAtTime(double time)
	{
		if (this.AssignedEntity == null)
		{
			return true;
		}
		return this.AssignedEntity.IsValidAtTime(time);
	}

	/// <summary>
	/// ignoreAlteration and actionId are not passed on. Without an entity the time is ignored and
	/// the fallback pose is returned.
	/// </summary>
	public void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlteration = false, uint actionId = 0u)
	{
		if (this.AssignedEntity != null)
		{
			this.AssignedEntity.GetPositionAndRotationAtTime(time, out position, out rotation);
		}
		else
		{
			position = this.Position;
			rotation = this.Rotation;
		}
	}

	public void SetDefinition(EncounterFlotillaTrajectoryDefinition definition)
	{
		this.TrajectoryDefinition = definition;
		// A null definition returns here, leaving any existing path builder bound to the previous
		// path.
		if (this.TrajectoryDefinition == null)
		{
			return;
		}
		if (this.TrajectoryDefinition.BezierPath != null)
		{
			// The path builder is created once and reused, so later definitions rebind the same
			// component instead of stacking new ones.
			if (this.bezierPathBuilder == null)
			{
				this.bezierPathBuilder = base.gameObject.AddComponent<BezierPathBuilder>();
				this.bezierPathBuilder.DisplayColoredSections = true;
			}
			this.bezierPathBuilder.BindBezierPath(this.TrajectoryDefinition.BezierPath);
		}
	}

	private void Awake()
	{
		this.arenaManager = base.GetComponentInParent<EncounterArenaManager>();
	}

	private void Update()
	{
		if (this.bezierPathBuilder != null)
		{
			// Sends only the movement since the last frame: a point that moved from (0,0,0) to
			// (1,2,0) gives a delta of (1,2,0).
			if (this.selectedControlPoint != null)
			{
				Vector3 position = this.selectedControlPoint.position;
				Vector3 deltaPosition = position - this.selectedControlPointLastPosition;
				this.bezierPathBuilder.OnTransformUpdate(this.selectedControlPoint, deltaPosition);
				this.selectedControlPointLastPosition = position;
			}
			// Runs every frame while a path builder exists, whether or not anything moved.
			this.bezierPathBuilder.ForceRefreshTrajectory();
		}
	}
}
