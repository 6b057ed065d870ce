/*
 * Datatable entry, read from XML, that lays out a star system discovery sequence. It holds where
 * each planet, each ship and the star system sit, the camera shots to play, and where the galaxy
 * camera stands. PlanetTransformation stores a planet's place as an orbit distance plus Euler
 * angles and converts it to and from a relative vector. IsValidForStarSystem picks entries by
 * planet count and Category. PostDeserialization only logs warnings, so an incomplete entry still
 * loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;
using System.Xml.Serialization;

public class SystemDiscoverySequenceDefinition : DatatableElement
{
	/// <summary>
	/// Maps a planet size string to a planetoid radius; the defaults are a radius of 1 and an empty
	/// size.
	/// </summary>
	public class PlanetoidRadiusFromPlanetSize
	{
		[XmlAttribute("Radius")]
		public float Radius
		{
			get;
			set;
		}

		[XmlAttribute("PlanetSize")]
		public string PlanetSize
		{
			get;
			set;
		}

		public PlanetoidRadiusFromPlanetSize()
		{
			this.Radius = 1f;
			this.PlanetSize = string.Empty;
		}
	}

	public class PlanetTransformation
	{
		[XmlAttribute("OrbitDistance")]
		public float OrbitDistance
		{
			get;
			set;
		}

		[XmlElement(Type = typeof(SerializableVector3), ElementName = "RevolutionAngles")]
		public SerializableVector3 RevolutionAngles
		{
			get;
			set;
		}

		[XmlElement(Type = typeof(SerializableVector3), ElementName = "PositionAngles")]
		public SerializableVector3 PositionAngles
		{
			get;
			set;
		}

		[XmlAttribute("Radius")]
		public float Radius
		{
			get;
			set;
		}

		public PlanetTransformation()
		{
			this.OrbitDistance = 1f;
			this.RevolutionAngles = Vector3.zero;
			this.PositionAngles = Vector3.zero;
			this.Radius = 1f;
		}

		/// <summary>
		/// Stores the vector's length as OrbitDistance and its direction as the Euler angles of a
		/// rotation looking along it. For (0, 0, 5) that gives distance 5 and angles (0, 0, 0).
		/// PositionAngles and Radius are left unchanged.
		/// </summary>
		public void UpdateFromRelativePosition(Vector3 relativePosition)
		{
			Quaternion rotation = Quaternion.LookRotation(relativePosition);
			this.OrbitDistance = relativePosition.magnitude;
			this.RevolutionAngles = rotation.eulerAngles;
		}

		/// <summary>
		/// Inverse of UpdateFromRelativePosition: it rotates the forward axis by RevolutionAngles
		/// and scales it by OrbitDistance, so angles (0, 0, 0) with distance 5 give (0, 0, 5).
		/// </summary>
		public Vector3 GetRelativePosition()
		{
			Quaternion rotation = Quaternion.Euler(this.RevolutionAngles);
			return rotation * Vector3.forward * this.OrbitDistance;
		}
	}

	/// <summary>
	/// Placement of one ship, named by Name and SelectorIndex; its position and rotation start at
	/// zero.
	/// </summary>
	public class ShipTransformation
	{
		[XmlElement(Type = typeof(SerializableVector3), ElementName = "Position")]
		public SerializableVector3 Position
		{
			get;
			set;
		}

		[XmlElement(Type = typeof(SerializableVector3), ElementName = "Rotation")]
		public SerializableVector3 Rotation
		{
			get;
			set;
		}

		[XmlAttribute("Name")]
		public string Name
		{
			get;
			set;
		}

		[XmlAttribute("SelectorIndex")]
		public int SelectorIndex
		{
			get;
			set;
		}

		public ShipTransformation()
		{
			this.Position = Vector3.zero;
			this.Rotation = Vector3.zero;
		}
	}

	/// <summary>
	/// Placement of the whole star system, which starts at the origin with no rotation and a scale
	/// of 1.
	/// </summary>
	public class StarSystemTransformation
	{
		[XmlElement(Type = typeof(SerializableVector3), ElementName = "Position")]
		public SerializableVector3 Position
		{
			get;
			set;
		}

		[XmlElement(Type = typeof(SerializableVector3), ElementName = "Rotation")]
		public SerializableVector3 Rotation
		{
			get;
			set;
		}

		[XmlAttribute("Scale")]
		public float Scale
		{
			get;
			set;
		}

		public StarSystemTransformation()
		{
			this.Position = Vector3.zero;
			this.Rotation = Vector3.zero;
			this.Scale = 1f;
		}
	}

	/// <summary>
	/// Category values compared by IsValidForStarSystem; CategoryGroundBattle is not one of the two
	/// values it accepts.
	/// </summary>
	public static readonly string CategoryDiscovery = "Discovery";

	public static readonly string CategoryDiscoveryAcademy = "DiscoveryAcademy";

	public static readonly string CategoryGroundBattle = "GroundBattle";

	[XmlElement("PlanetTransformation")]
	public List<SystemDiscoverySequenceDefinition.PlanetTransformation> PlanetTransformations { get; set; }

	[XmlElement("GalaxyPlanetTransformation")]
	public List<SystemDiscoverySequenceDefinition.PlanetTransformation> GalaxyPlanetTransformations { get; set; }

	[XmlElement("ShipTransformation")]
	public List<SystemDiscoverySequenceDefinition.ShipTransformation> ShipTransformations { get; set; }

	[XmlElement("Shot")]
	public List<CameraShotDefinition> CameraShotDefinitions { get; set; }

	[XmlAttribute("Category")]
	public string Category { get; set; }

	[XmlElement("StarSystemTransform")]
	public SystemDiscoverySequenceDefinition.StarSystemTransformation StarSystemTransform { get; set; }

	[XmlElement(Type = typeof(SerializableVector3), ElementName = "GalaxyCameraPosition")]
	public SerializableVector3 GalaxyCameraPosition { get; set; }

	[XmlElement(Type = typeof(SerializableVector3), ElementName = "GalaxyCameraEulerAngles")]
	public SerializableVector3 GalaxyCameraEulerAngles { get; set; }

	[XmlElement("PlanetoidRadiusFromPlanetSize")]
	public List<SystemDiscoverySequenceDefinition.PlanetoidRadiusFromPlanetSize> PlanetoidRadiusFromPlanetSizes { get; set; }

	/// <summary>
	/// A sequence fits only when it has one PlanetTransformation per planet and its Category
	/// matches the kind of system; a null list never fits. For example, a four-planet system
	/// without the academy needs four transformations and Category Discovery, and with the academy
	/// it needs DiscoveryAcademy.
	/// </summary>
	public bool IsValidForStarSystem(StarSystemNode starSystem)
	{
		if (this.PlanetTransformations == null)
		{
			return false;
		}
		if (starSystem.ContainsTheAcademy)
		{
			return this.PlanetTransformations.Count == starSystem.Planets.Count && this.Category == SystemDiscoverySequenceDefinition.CategoryDiscoveryAcademy;
		}
		return this.PlanetTransformations.Count == starSystem.Planets.Count && this.Category == SystemDiscoverySequenceDefinition.CategoryDiscovery;
	}

	/// <summary>
	/// Reports problems as warnings and neither clears nor rejects the entry. The count check runs
	/// only when both planet lists exist: with 3 and 2 entries it logs both counts.
	/// </summary>
	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.GalaxyPlanetTransformations == null || this.GalaxyPlanetTransformations.Count == 0)
		{
			Cyrotor.Diagnostics.LogWarning("SystemDiscoverySequenceDefinition [{0}] has no GalaxyPlanetTransformations defined.", new object[]
			{
				this.Name
			});
		}
		if (this.PlanetTransformations == null || this.PlanetTransformations.Count == 0)
		{
			Cyrotor.Diagnostics.LogWarning("SystemDiscoverySequenceDefinition [{0}] has no PlanetTransformations defined.", new object[]
			{
				this.Name
			});
		}
		if (this.PlanetTransformations != null && this.GalaxyPlanetTransformations != null && this.PlanetTransformations.Count != this.GalaxyPlanetTransformations.Count)
		{
			Cyrotor.Diagnostics.LogWarning("SystemDiscoverySequenceDefinition [{0}] has PlanetTransformations.Count ({1}) != GalaxyPlanetTransformations.Count ({2})", new object[]
			{
				this.Name,
				this.PlanetTransformations.Count,
				this.GalaxyPlanetTransformations.Count
			});
		}
		if (this.CameraShotDefinitions == null || this.CameraShotDefinitions.Count == 0)
		{
			Cyrotor.Diagnostics.LogWarning("SystemDiscoverySequenceDefinition [{0}] has no CameraShot defined.", new object[]
			{
				this.Name
			});
		}
	}
}
