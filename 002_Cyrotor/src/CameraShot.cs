/*
 * Builds a playable camera shot from a CameraShotDefinition by wrapping each key definition in a
 * CameraShotKey and keeping the keys ordered by their start ratio. The constructor copies the
 * definition's duration and applies an optional late-start trim. Either ResetKeysParameters or the
 * definition's BuildCameraShot binds each key's offsets to targets, and OnBeingActivated passes
 * each key its absolute start time. GetCameraParametersAtTime then evaluates the current key and
 * blends toward the next one, layer by layer. SortKeys rewrites Definition.Keys to match Keys, so
 * adding or removing keys here also edits the definition. Dispose releases the keys and drops the
 * definition.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Cinematic;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public class CameraShot : IDisposable
{
	#region Constructors

	/// <summary>
	/// Plays the shot from the beginning: no late-start trim, and an absolute start time of zero.
	/// </summary>
	public CameraShot(CameraShotDefinition definition) : this(definition, 0f, 0.0)
	{ }

	public CameraShot(CameraShotDefinition definition, float lateStartTimeRatio, double startTime)
	{
		if (definition == null)
		{
			throw new ArgumentNullException("definition");
		}

		// Only a null list is rejected here, so an empty key list gets past this check.
		if (definition.Keys == null)
		{
			throw new Diagnostics.Exception("The shot does not define any keys...");
		}

		this.startTime = startTime;

		Definition = definition;
		// Duration has to be set before SetLateStartTimeRatio runs, because that method subtracts
		// the trim from the current Duration. For example, a duration of 5 with a ratio of 0.1
		// becomes 4.5.
		Duration = Definition.Duration;
		this.SetLateStartTimeRatio(lateStartTimeRatio);

		Keys = new List<CameraShotKey>(this.Definition.Keys.Count);
		this.BuildKeys();
	}

	#endregion

	#region Properties

	public List<CameraShotKey> Keys
	{
		get;
		private set;
	}

	public CameraShotDefinition Definition
	{
		get;
		private set;
	}

	/// <summary>
	/// The untrimmed length from the definition, used for every key timing. Duration can be
	/// shortened by the late-start trim or by SetDuration.
	/// </summary>
	public double BaseDuration
	{
		get
		{
			return this.Definition.Duration;
		}
	}

	public double Duration
	{
		get;
		private set;
	}

	public float LateStartTimeRatio
	{
		get;
		private set;
	}

	#endregion

	#region Methods

	public void Dispose()
	{
		Dispose(true);
	}

	public void OnBeingActivated()
	{
		for (int i = 0; i < this.Keys.Count; i++)
		{
			// The absolute key time is the stored shot start plus the key's ratio times
			// BaseDuration. For example, a start of 10, a ratio of 0.4 and a base of 5 give 12.
			double startTimeOfTheKey = this.startTime + this.Keys[i].StartTimeRatio * this.BaseDuration;
			this.Keys[i].OnBeingActivated(startTimeOfTheKey);
		}
	}

	public void AddKeyFromDefinition(CameraShotKeyDefinition keyDefinition)
	{
		// The new key's definition reaches Definition.Keys only because SortKeys rebuilds that
		// list from Keys.
		this.Keys.Add(new CameraShotKey(keyDefinition));
		this.SortKeys();
	}

	public bool RemoveKey(CameraShotKey keyToRemove)
	{
		// The key at index 0, which has the earliest start ratio, is refused, so a shot that has
		// keys always keeps its first one.
		if (this.Keys.Count > 0 && this.Keys[0] == keyToRemove)
		{
			return false;
		}

		if (this.Keys.Remove(keyToRemove))
		{
			this.SortKeys();
			return true;
		}

		return false;
	}

	public void SortKeys()
	{
		if (this.Keys.Count > 1)
		{
			// List.Sort is not stable, so keys that share a start ratio may change their relative
			// order.
			this.Keys.Sort((left, right) => { return left.StartTimeRatio.CompareTo(right.StartTimeRatio); });
		}

		// Rebuilds the definition's list in the same order as Keys, so each index refers to the
		// same key in both lists.
		this.Definition.Keys.Clear();
		for (int i = 0; i < this.Keys.Count; i++)
		{
			this.Definition.Keys.Add(this.Keys[i].Definition);
		}
	}

	/// <summary>
	/// Passed by ref so a null list can be created here and handed back to the caller. Collects the
	/// initial targets of all four offset groups of every key, with each target appearing once.
	/// </summary>
	public void FillInvolvedTargetsList(ref List<ICameraTarget> involvedTargets)
	{
		if (involvedTargets == null)
		{
			involvedTargets = new List<ICameraTarget>();
		}

		for (int i = 0; i < this.Keys.Count; i++)
		{
			if (this.Keys[i].MainTargetOffset != null && this.Keys[i].MainTargetOffset.InitialTarget != null)
			{
				this.RegisterInvolvedTarget(involvedTargets, this.Keys[i].MainTargetOffset.InitialTarget);
			}

			if (this.Keys[i].AdditionalTargetOffsets != null)
			{
				for (int j = 0; j < this.Keys[i].AdditionalTargetOffsets.Length; j++)
				{
					if (this.Keys[i].AdditionalTargetOffsets[j].InitialTarget != null)
					{
						this.RegisterInvolvedTarget(involvedTargets, this.Keys[i].AdditionalTargetOffsets[j].InitialTarget);
					}
				}
			}

			if (this.Keys[i].MainTargetToFollowOffset != null && this.Keys[i].MainTargetToFollowOffset.InitialTarget != null)
			{
				this.RegisterInvolvedTarget(involvedTargets, this.Keys[i].MainTargetToFollowOffset.InitialTarget);
			}

			if (this.Keys[i].AdditionalTargetToFollowOffsets != null)
			{
				for (int j = 0; j < this.Keys[i].AdditionalTargetToFollowOffsets.Length; j++)
				{
					if (this.Keys[i].AdditionalTargetToFollowOffsets[j].InitialTarget != null)
					{
						this.RegisterInvolvedTarget(involvedTargets, this.Keys[i].AdditionalTargetToFollowOffsets[j].InitialTarget);
					}
				}
			}
		}
	}

	public void RegisterInvolvedTarget(List<ICameraTarget> involvedTargets, ICameraTarget target)
	{
		// A linear Contains check, so a target already in the list is not added a second time.
		if (!involvedTargets.Contains(target))
		{
			involvedTargets.Add(target);
		}
	}

	/// <summary>
	/// Uses the given shotStartTime rather than the stored startTime, and leaves the stored value
	/// unchanged for OnBeingActivated.
	/// </summary>
	public void ResetKeysParameters(double shotStartTime, List<ICameraTarget> availableTargets, params object[] additionalParameters)
	{
		for (int i = 0; i < this.Keys.Count; i++)
		{
			double startTimeOfTheKey = shotStartTime + this.Keys[i].StartTimeRatio * this.BaseDuration;
			this.Keys[i].InitTargetOffsets(startTimeOfTheKey, availableTargets, additionalParameters);
			this.Keys[i].InitTargetToFollowOffsets(startTimeOfTheKey, availableTargets, additionalParameters);
		}
	}

	/// <summary>
	/// durationRatio is a fraction of the shot. When the current key has no transition, or it is
	/// the last key, the key's own values are returned unblended.
	/// </summary>
	public CameraParameters GetCameraParametersAtTime(float durationRatio)
	{
		int indexOfTheKeyAtGivenTime = this.GetKeyIndexAtTime(durationRatio);
		CameraShotKey keyAtGivenTime = this.Keys[indexOfTheKeyAtGivenTime];

		Vector3 cameraPosition = keyAtGivenTime.GetCameraPosition();
		Quaternion cameraRotation = keyAtGivenTime.GetCameraRotation(cameraPosition);
		Vector3 cameraLocalOffset = keyAtGivenTime.CameraLocalOffset;
		float cameraFieldOfView = keyAtGivenTime.GetCameraFieldOfView();

		if (keyAtGivenTime.Transition != null && indexOfTheKeyAtGivenTime < this.Keys.Count - 1)
		{
			CameraShotKey nextKey = this.Keys[indexOfTheKeyAtGivenTime + 1];
			// The gap to the next key, measured in shot ratio rather than in seconds.
			float keyDuration = nextKey.StartTimeRatio - keyAtGivenTime.StartTimeRatio;

			// Position.

			CameraShotKeyLayerTransitionDefinition positionTransitionLayer = keyAtGivenTime.Transition.GetLayerTransitionByTags(CameraShotKeyTransitionLayerTags.Position);
			if (positionTransitionLayer != null)
			{
				// A layer starts blending partway into the key. For example, with a key at 0.2 and
				// the next at 0.6, a layer ratio of 0.5 starts at 0.4. At a durationRatio of 0.5
				// the effective ratio is (0.5-0.4)/(0.6-0.4)=0.5, which is then passed through the
				// layer's blend curve.
				float startOfTransitionRatio = keyAtGivenTime.StartTimeRatio + keyDuration * positionTransitionLayer.StartTimeRatio;
				if (durationRatio > startOfTransitionRatio)
				{
					float effectiveRatioInKey = (durationRatio - startOfTransitionRatio) / (nextKey.StartTimeRatio - startOfTransitionRatio);
					float blendFactor = positionTransitionLayer.GetTransitionBlendFactor(effectiveRatioInKey);

					Vector3 nextPosition = nextKey.GetCameraPosition();
					cameraPosition = Vector3.Lerp(cameraPosition, nextPosition, blendFactor);

					Vector3 nextLocalOffset = nextKey.CameraLocalOffset;
					// The local offset uses the same blend factor as the position, so both arrive
					// at the next key's values together.
					cameraLocalOffset = Vector3.Lerp(cameraLocalOffset, nextLocalOffset, blendFactor);
				}
			}

			// Rotation.

			CameraShotKeyLayerTransitionDefinition rotationTransitionLayer = keyAtGivenTime.Transition.GetLayerTransitionByTags(CameraShotKeyTransitionLayerTags.Rotation);
			if (rotationTransitionLayer != null)
			{
				float startOfTransitionRatio = keyAtGivenTime.StartTimeRatio + keyDuration * rotationTransitionLayer.StartTimeRatio;
				if (durationRatio > startOfTransitionRatio)
				{
					float effectiveRatioInKey = (durationRatio - startOfTransitionRatio) / (nextKey.StartTimeRatio - startOfTransitionRatio);
					float blendFactor = rotationTransitionLayer.GetTransitionBlendFactor(effectiveRatioInKey);

					// The next key's rotation is computed from the already blended position, so
					// the position layer has to be evaluated before this one.
					Quaternion nextRotation = nextKey.GetCameraRotation(cameraPosition);
					// The SphericalRotation option selects Slerp; otherwise Quaternion.Lerp is
					// used.
					if ((rotationTransitionLayer.LayerOptions & CameraShotKeyTransitionLayerOptions.SphericalRotation) != 0)
					{
						cameraRotation = Quaternion.Slerp(cameraRotation, nextRotation, blendFactor);
					}
					else
					{
						cameraRotation = Quaternion.Lerp(cameraRotation, nextRotation, blendFactor);
					}
				}
			}

			// Field of view.

			CameraShotKeyLayerTransitionDefinition fieldOfViewTransitionLayer = keyAtGivenTime.Transition.GetLayerTransitionByTags(CameraShotKeyTransitionLayerTags.FieldOfView);
			if (fieldOfViewTransitionLayer != null)
			{
				float startOfTransitionRatio = keyAtGivenTime.StartTimeRatio + keyDuration * fieldOfViewTransitionLayer.StartTimeRatio;
				if (durationRatio > startOfTransitionRatio)
				{
					float effectiveRatioInKey = (durationRatio - startOfTransitionRatio) / (nextKey.StartTimeRatio - startOfTransitionRatio);
					float blendFactor = fieldOfViewTransitionLayer.GetTransitionBlendFactor(effectiveRatioInKey);

					cameraFieldOfView = Mathf.Lerp(cameraFieldOfView, nextKey.GetCameraFieldOfView(), blendFactor);
				}
			}
		}

		// The local offset is applied in camera space using the final rotation. With identity
		// rotation, an offset of (0,0,-2) moves the camera 2 units along negative z.
		cameraPosition += cameraRotation * cameraLocalOffset;
		return new CameraParameters(cameraFieldOfView, cameraPosition, cameraRotation);
	}

	/// <summary>
	/// Compares references and returns -1 when the key is not in the list.
	/// </summary>
	public int GetKeyIndex(CameraShotKey key)
	{
		for (int i = 0; i < Keys.Count; i++)
		{
			if (Keys[i] == key)
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Finds the key whose range [start, next start) contains the ratio. With ratios 0, 0.5 and 1,
	/// a query of 0.7 gives 1 and a query of 1.0 gives 2. Any ratio not covered, including one
	/// before the first key, falls through to the last index, which is -1 when the list is empty.
	/// </summary>
	public int GetKeyIndexAtTime(float durationRatio)
	{
		for (int i = 0; i < this.Keys.Count - 1; i++)
		{
			if (Keys[i].StartTimeRatio <= durationRatio && durationRatio < Keys[i + 1].StartTimeRatio)
			{
				return i;
			}
		}

		return this.Keys.Count - 1;
	}

	/// <summary>
	/// Accepts values from 0 up to the definition's LateStartTimeRatio. Out-of-range values log a
	/// warning and change nothing. Each accepted call subtracts BaseDuration times the ratio from
	/// the current Duration: with 5 and 0.15 that is 0.75.
	/// </summary>
	public void SetLateStartTimeRatio(float lateStartTimeRatio)
	{
		if (lateStartTimeRatio < 0f)
		{
			Game.LogWarning("The late start time ratio must be positive or null ({0})", lateStartTimeRatio);
			return;
		}

		if (lateStartTimeRatio > this.Definition.LateStartTimeRatio)
		{
			Game.LogWarning("The late start time ratio can't exceed {0} ({1})", Definition.LateStartTimeRatio, lateStartTimeRatio);
			return;
		}

		this.LateStartTimeRatio = lateStartTimeRatio;

		double reduc = BaseDuration * LateStartTimeRatio;
		Duration -= reduc;
	}

	/// <summary>
	/// Overrides only Duration. BaseDuration and key timing are unaffected, and a negative value is
	/// logged and ignored.
	/// </summary>
	public void SetDuration(double newDuration)
	{
		if (newDuration < 0.0)
		{
			Game.LogError("The duration must be positive or null ({0})", newDuration);
			return;
		}
		Duration = newDuration;
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposed)
		{
			return;
		}

		// disposed is set only on this branch, so a call with false can run again later.
		if (disposing)
		{
			Definition = null;
			this.ClearKeys();

			disposed = true;
		}
	}

	#endregion

	#region Private methods

	private void ClearKeys()
	{
		// Each key disposes its own target offsets before the list is emptied.
		for (int i = 0; i < this.Keys.Count; i++)
		{
			Keys[i].Dispose();
		}

		this.Keys.Clear();
	}

	private void BuildKeys()
	{
		// Creates one key per definition key in definition order, without sorting.
		for (int i = 0; i < this.Definition.Keys.Count; i++)
		{
			this.Keys.Add(new CameraShotKey(this.Definition.Keys[i]));
		}
	}

	#endregion

	#region Fields

	protected bool disposed;
	/// <summary>
	/// The absolute start time given to the constructor; only OnBeingActivated reads it.
	/// </summary>
	protected double startTime;

	#endregion
}
