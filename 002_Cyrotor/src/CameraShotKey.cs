/*
 * Holds the runtime state of one key of a shot. It builds CameraTargetOffset objects from its
 * definition for look-at targets and for followed targets, and falls back to the definition's
 * fixed position and rotation when the matching main offset is absent. Position is the followed
 * target plus the sum of the follow offsets. Rotation looks from a supplied position toward the
 * look-at target plus its offsets, using the definition's up vector. InitTarget* binds the offsets
 * to targets, and OnBeingActivated passes each offset its start time. Start ratio, transition,
 * field of view and local offset are read live from the definition.
 */
using System;
using Cyrotor.Unity.Cinematic;
using UnityEngine;

public class CameraShotKey : IDisposable
{
	#region Constructors

	public CameraShotKey(CameraShotKeyDefinition definition)
	{
		if (definition == null)
		{
			throw new ArgumentNullException("definition");
		}

		this.Definition = definition;
		this.InitDataFromDefinition();
	}

	#endregion

	#region Properties

	public CameraShotKeyDefinition Definition
	{
		get;
		private set;
	}

	/// <summary>
	/// Read live from the definition, so changing the definition's ratio affects ordering the next
	/// time CameraShot.SortKeys runs.
	/// </summary>
	public float StartTimeRatio
	{
		get
		{
			return Definition.StartTimeRatio;
		}
	}

	public CameraShotKeyTransitionDefinition Transition
	{
		get
		{
			return Definition.Transition;
		}
	}

	public Vector3 DefaultCameraPosition
	{
		get;
		private set;
	}

	public Quaternion DefaultCameraRotation
	{
		get;
		private set;
	}

	public CameraTargetOffset MainTargetOffset
	{
		get;
		private set;
	}

	public CameraTargetOffset MainTargetToFollowOffset
	{
		get;
		private set;
	}

	public CameraTargetOffset[] AdditionalTargetOffsets
	{
		get;
		private set;
	}

	public CameraTargetOffset[] AdditionalTargetToFollowOffsets
	{
		get;
		private set;
	}

	public Vector3 CameraLocalOffset
	{
		get
		{
			return (Vector3)Definition.CameraLocalOffset;
		}
	}

	#endregion

	#region Methods

	public void Dispose()
	{
		Dispose(true);
	}

	public void OnBeingActivated(double startTime)
	{
		if (this.MainTargetOffset != null)
		{
			this.MainTargetOffset.OnBeingActivated(startTime);
		}

		if (this.AdditionalTargetOffsets != null)
		{
			for (int j = 0; j < this.AdditionalTargetOffsets.Length; j++)
			{
				this.AdditionalTargetOffsets[j].OnBeingActivated(startTime);
			}
		}

		if (this.MainTargetToFollowOffset != null)
		{
			this.MainTargetToFollowOffset.OnBeingActivated(startTime);
		}

		if (this.AdditionalTargetToFollowOffsets != null)
		{
			for (int j = 0; j < this.AdditionalTargetToFollowOffsets.Length; j++)
			{
				this.AdditionalTargetToFollowOffsets[j].OnBeingActivated(startTime);
			}
		}
	}

	/// <summary>
	/// Additional offsets are built only when the matching main offset exists. Without a main
	/// offset, the additional array is left as it was, which is null after construction.
	/// </summary>
	public void InitDataFromDefinition()
	{
		if (this.Definition.MainTargetOffset != null)
		{
			this.MainTargetOffset = new CameraTargetOffset(this.Definition.MainTargetOffset);
			if (this.Definition.AdditionalTargetOffsets != null)
			{
				this.AdditionalTargetOffsets = new CameraTargetOffset[this.Definition.AdditionalTargetOffsets.Count];
				for (int i = 0; i < this.Definition.AdditionalTargetOffsets.Count; i++)
				{
					this.AdditionalTargetOffsets[i] = new CameraTargetOffset(this.Definition.AdditionalTargetOffsets[i]);
				}
			}
		}
		else
		{
			this.MainTargetOffset = null;
		}

		if (this.Definition.MainTargetToFollowOffset != null)
		{
			this.MainTargetToFollowOffset = new CameraTargetOffset(this.Definition.MainTargetToFollowOffset);
			if (this.Definition.AdditionalTargetToFollowOffsets != null)
			{
				this.AdditionalTargetToFollowOffsets = new CameraTargetOffset[this.Definition.AdditionalTargetToFollowOffsets.Count];
				for (int i = 0; i < this.Definition.AdditionalTargetToFollowOffsets.Count; i++)
				{
					this.AdditionalTargetToFollowOffsets[i] = new CameraTargetOffset(this.Definition.AdditionalTargetToFollowOffsets[i]);
				}
			}
		}
		else
		{
			this.MainTargetToFollowOffset = null;
		}

		// Converts the definition's stored values into Unity types for the fallback pose.
		this.DefaultCameraPosition = (Vector3)this.Definition.CameraPosition;
		this.DefaultCameraRotation = (Quaternion)this.Definition.CameraRotation;
	}

	/// <summary>
	/// Restores only the fallback pose and leaves the target offsets as they are.
	/// </summary>
	public void ResetDataFromDefinition()
	{
		this.DefaultCameraPosition = (Vector3)this.Definition.CameraPosition;
		this.DefaultCameraRotation = (Quaternion)this.Definition.CameraRotation;
	}

	public float GetCameraFieldOfView()
	{
		return this.Definition.FieldOfView;
	}

	/// <summary>
	/// For example, a followed target at (10,0,0) with a main offset of (0,2,-5) and one additional
	/// offset of (1,0,0) gives (11,2,-5).
	/// </summary>
	public Vector3 GetCameraPosition()
	{
		if (this.MainTargetToFollowOffset == null)
		{
			return this.DefaultCameraPosition;
		}

		Vector3 additionalOffset = this.MainTargetToFollowOffset.GetOffset();
		if (this.AdditionalTargetToFollowOffsets != null)
		{
			for (int i = 0; i < this.AdditionalTargetToFollowOffsets.Length; i++)
			{
				additionalOffset += this.AdditionalTargetToFollowOffsets[i].GetOffset();
			}
		}

		return this.MainTargetToFollowOffset.GetTargetPosition() + additionalOffset;
	}

	/// <summary>
	/// Takes the position as a parameter so CameraShot can pass a blended position. The look-at
	/// point is the main target position plus the main offset and every additional offset.
	/// </summary>
	public Quaternion GetCameraRotation(Vector3 cameraPosition)
	{
		if (this.MainTargetOffset == null)
		{
			return this.DefaultCameraRotation;
		}

		Vector3 targetPositionWithOffsets = this.MainTargetOffset.GetTargetPosition() + this.MainTargetOffset.GetOffset();
		if (this.AdditionalTargetOffsets != null)
		{
			for (int i = 0; i < this.AdditionalTargetOffsets.Length; i++)
			{
				targetPositionWithOffsets += this.AdditionalTargetOffsets[i].GetOffset();
			}
		}

		Vector3 dir = Vector3.Normalize(targetPositionWithOffsets - cameraPosition);
		return Quaternion.LookRotation(dir, (Vector3)this.Definition.UpVector);
	}

	public void InitTargetOffsets(double keyStartTime, System.Collections.Generic.List<ICameraTarget> availableTargets, params object[] parameters)
	{
		// No main look-at offset means no additional offsets were built either, so there is
		// nothing to bind.
		if (this.MainTargetOffset == null)
		{
			return;
		}

		this.MainTargetOffset.InitTarget(keyStartTime, availableTargets, parameters);
		if (this.AdditionalTargetOffsets != null)
		{
			for (int i = 0; i < this.AdditionalTargetOffsets.Length; i++)
			{
				this.AdditionalTargetOffsets[i].InitTarget(keyStartTime, availableTargets, parameters);
			}
		}
	}

	public void InitTargetToFollowOffsets(double keyStartTime, System.Collections.Generic.List<ICameraTarget> availableTargets, params object[] parameters)
	{
		if (this.MainTargetToFollowOffset == null)
		{
			return;
		}

		this.MainTargetToFollowOffset.InitTarget(keyStartTime, availableTargets, parameters);

		if (this.AdditionalTargetToFollowOffsets != null)
		{
			for (int i = 0; i < this.AdditionalTargetToFollowOffsets.Length; i++)
			{
				this.AdditionalTargetToFollowOffsets[i].InitTarget(keyStartTime, availableTargets, parameters);
			}
		}
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Disposes and releases every offset this key created. disposed is set only when disposing is
	/// true.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}

		if (disposing)
		{
			Definition = null;

			if (this.MainTargetOffset != null)
			{
				this.MainTargetOffset.Dispose();
				this.MainTargetOffset = null;
			}

			if (this.MainTargetToFollowOffset != null)
			{
				this.MainTargetToFollowOffset.Dispose();
				this.MainTargetToFollowOffset = null;
			}

			if (this.AdditionalTargetOffsets != null)
			{
				for (int i = 0; i < this.AdditionalTargetOffsets.Length; i++)
				{
					this.AdditionalTargetOffsets[i].Dispose();
				}
				this.AdditionalTargetOffsets = null;
			}

			if (this.AdditionalTargetToFollowOffsets != null)
			{
				for (int i = 0; i < this.AdditionalTargetToFollowOffsets.Length; i++)
				{
					this.AdditionalTargetToFollowOffsets[i].Dispose();
				}
				this.AdditionalTargetToFollowOffsets = null;
			}

			disposed = true;
		}
	}

	#endregion

	#region Fields

	private bool disposed;

	#endregion
}
