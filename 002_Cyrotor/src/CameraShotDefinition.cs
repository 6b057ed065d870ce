/*
 * Describes a camera shot for XML loading: its duration, start and end tolerance ratios, ordered
 * key definitions, and alteration definitions of several concrete types. It also decides whether
 * and when a shot can play. IsValid calls the virtual GetCameraShotStartTime, which in this base
 * form only checks every key against the targets at the preferred time. BuildCameraShot creates a
 * CameraShot and binds its keys to the available targets. PostDeserialization rejects a shot
 * without keys and bounds the ratios after loading.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Cinematic;
using UnityEngine;

[XmlRoot("Shot")]
[XmlType("Shot")]
public class CameraShotDefinition : DatatableElement
{
	/// <summary>
	/// These defaults match the DefaultValue attributes, so XmlSerializer omits a ratio that still
	/// equals its default. Duration has no such attribute and is always written.
	/// </summary>
	public CameraShotDefinition()
	{
		Duration = 5.0;

		LateStartTimeRatio = 0.15f;
		EarlyEndTimeRatio = 0.85f;
		LateEndTimeRatio = 1.2f;
	}

	#region Properties

	[XmlAttribute("Duration")]
	public double Duration
	{
		get;
		set;
	}

	[XmlAttribute("LateStartTimeRatio")]
	[System.ComponentModel.DefaultValue(0.15f)]
	public float LateStartTimeRatio
	{
		get;
		set;
	}

	[XmlAttribute("EarlyEndTimeRatio")]
	[System.ComponentModel.DefaultValue(0.85f)]
	public float EarlyEndTimeRatio
	{
		get;
		set;
	}

	[XmlAttribute("LateEndTimeRatio")]
	[System.ComponentModel.DefaultValue(1.2f)]
	public float LateEndTimeRatio
	{
		get;
		set;
	}

	/// <summary>
	/// Each key is written as a repeated Key element directly under the shot, with no wrapping list
	/// element.
	/// </summary>
	[XmlElement(Type = typeof(CameraShotKeyDefinition), ElementName = "Key")]
	public List<CameraShotKeyDefinition> Keys
	{
		get;
		set;
	}

	/// <summary>
	/// The element name selects the concrete alteration subclass when reading and when writing.
	/// </summary>
	[XmlElement(Type = typeof(CameraAlterationDefinition_Shake), ElementName = "AlterationShake")]
	[XmlElement(Type = typeof(CameraAlterationDefinition_Damping), ElementName = "AlterationDamping")]
	[XmlElement(Type = typeof(CameraAlterationDefinition_Focus), ElementName = "AlterationFocus")]
	[XmlElement(Type = typeof(CameraAlterationDefinition_Audio), ElementName = "AlterationAudio")]
	[XmlElement(Type = typeof(CameraAlterationDefinition_Event), ElementName = "AlterationEvent")]
	[XmlElement(Type = typeof(CameraAlterationDefinition_PlanetDestruction), ElementName = "AlterationPlanetDestruction")]
	public List<CameraAlterationDefinition> Alterations
	{
		get;
		set;
	}

	#endregion

	#region Methods

	public void AddKey(CameraShotKeyDefinition key)
	{
		// Deserialization can leave the lists null, so they are created on first use.
		if (this.Keys == null)
		{
			this.Keys = new List<CameraShotKeyDefinition>();
		}

		this.Keys.Add(key);
	}

	public void AddAlteration(CameraAlterationDefinition alteration)
	{
		if (this.Alterations == null)
		{
			this.Alterations = new List<CameraAlterationDefinition>();
		}

		this.Alterations.Add(alteration);
	}

	public bool RemoveAlteration(CameraAlterationDefinition alteration)
	{
		if (this.Alterations == null)
		{
			return false;
		}

		return this.Alterations.Remove(alteration);
	}

	public void DeleteKey(CameraShotKeyDefinition key) {
		Keys.Remove(key);
	}

	/// <summary>
	/// The lateStartTimeRatio is checked by CameraShot.SetLateStartTimeRatio. Key times here use
	/// BaseDuration, the same formula as CameraShot.ResetKeysParameters.
	/// </summary>
	public virtual CameraShot BuildCameraShot(double shotStartTime, float lateStartTimeRatio, List<ICameraTarget> availableTargets, params object[] additionalParameters)
	{
		CameraShot cameraShot = new CameraShot(this, lateStartTimeRatio, shotStartTime);

		for (int i = 0; i < cameraShot.Keys.Count; i++)
		{
			double startTimeOfTheKey = shotStartTime + cameraShot.Keys[i].StartTimeRatio * cameraShot.BaseDuration;
			cameraShot.Keys[i].InitTargetOffsets(startTimeOfTheKey, availableTargets, additionalParameters);
			cameraShot.Keys[i].InitTargetToFollowOffsets(startTimeOfTheKey, availableTargets, additionalParameters);
		}

		return cameraShot;
	}

	/// <summary>
	/// The base version ignores the early and late bounds and always reports a late-start ratio of
	/// 0. A return of -1 means the shot cannot play.
	/// </summary>
	public virtual double GetCameraShotStartTime(double preferredStartTime, double possibleEarlyStartTime, double possibleLateStartTime, out float lateStartTimeRatio, out CameraShotInvalidityTags invalidityTags, List<ICameraTarget> availableTargets, List<ICameraTarget> occlusionTargets, params object[] additionalParameters)
	{
		invalidityTags = CameraShotInvalidityTags.None;
		lateStartTimeRatio = 0f;

		if (!this.AreKeysValid(preferredStartTime, availableTargets, occlusionTargets, additionalParameters))
		{
			invalidityTags |= CameraShotInvalidityTags.InvalidTargetsForKeys;
			return -1.0;
		}

		return preferredStartTime;
	}

	public virtual bool CouldBeValid(IGalaxyEncounterEntity directorOwner, IEnumerable<IGalaxyEncounterEntity> entities)
	{
		// The base definition has no entity requirements.
		return true;
	}

	public virtual bool IsValid(double preferredStartTime, double possibleEarlyStartTime, double possibleLateStartTime, out double startTime, out float lateStartTimeRatio, out CameraShotInvalidityTags invalidityTags, List<ICameraTarget> availableTargets, List<ICameraTarget> occlusionTargets, params object[] additionalParameters)
	{
		startTime = this.GetCameraShotStartTime(preferredStartTime, possibleEarlyStartTime, possibleLateStartTime, out lateStartTimeRatio, out invalidityTags, availableTargets, occlusionTargets, additionalParameters);
		// A start time of exactly 0 counts as valid; only negative results fail.
		return startTime >= 0.0;
	}

	public override void PostDeserialization()
	{
		if (this.Keys == null || this.Keys.Count == 0)
		{
			throw new Cyrotor.Diagnostics.Exception("The shot does not define any keys...");
		}

		// Both ratios are clamped to [0,1], and the late end is raised to at least 1. For example,
		// 1.5 stays as it is and 0.9 becomes 1.
		LateStartTimeRatio = Mathf.Clamp01(LateStartTimeRatio);
		EarlyEndTimeRatio = Mathf.Clamp01(EarlyEndTimeRatio);

		if (this.LateEndTimeRatio < 1f)
		{
			this.LateEndTimeRatio = 1f;
		}
	}

	#endregion

	#region Protected methods

	protected bool AreKeysValid(double time, List<ICameraTarget> availableTargets, List<ICameraTarget> occlusionTargets, params object[] additionalParameters)
	{
		if (this.Keys == null)
		{
			return false;
		}

		for (int i = 0; i < Keys.Count; i++)
		{
			// Uses Duration from this definition and stops at the first key that fails.
			double startTimeOfTheKey = time + Keys[i].StartTimeRatio * Duration;
			if (!Keys[i].IsValid(startTimeOfTheKey, availableTargets, occlusionTargets, additionalParameters))
			{
				return false;
			}
		}
		return true;
	}

	#endregion
}
