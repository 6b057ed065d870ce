/*
 * Keeps shots end to end on a timeline, so a shot starts at the sum of the durations before it,
 * and maps a time to camera parameters. AddCameraShot accumulates Duration and the preferred,
 * early and late start times for the next shot. GetCameraParametersAtTime finds the shot covering
 * the time. When that shot changes, it activates the shot and reflags the involved targets through
 * OnCurrentShotChanged. It then samples the shot, runs the result through
 * CameraAlterationController and starts the shot's alterations whose windows contain the time.
 * BuildDirectorFromDefinition disposes the current shots and rebuilds them from a definition.
 */
using System;
using System.Collections.Generic;

public class Director : IDisposable
{
	public Director()
	{
		this.Shots = new List<CameraShot>();
		this.CameraAlterationController = new CameraAlterationController();
		this.AvailableTargets = new List<ICameraTarget>();
		this.NextShotPreferredStartTime = 0.0;
		this.NextShotEarlyStartTime = 0.0;
		this.NextShotLateStartTime = 0.0;
	}

	public event Action<CameraShot> CameraShotReceived;

	public List<ICameraTarget> AvailableTargets { get; protected set; }

	public List<CameraShot> Shots { get; protected set; }

	public double NextShotPreferredStartTime { get; protected set; }

	public double NextShotEarlyStartTime { get; protected set; }

	public double NextShotLateStartTime { get; protected set; }

	public double Duration { get; protected set; }

	public CameraAlterationController CameraAlterationController { get; protected set; }

	public void Dispose()
	{
		this.Dispose(true);
	}

	public void RegisterTarget(ICameraTarget target)
	{
		// Duplicates are allowed; UnregisterTarget removes only the first occurrence.
		this.AvailableTargets.Add(target);
		if (target.CanOccludeCameraVision)
		{
			this.targetsThatCanOccludeCameraVision.Add(target);
		}
	}

	public void UnregisterTarget(ICameraTarget target)
	{
		this.AvailableTargets.Remove(target);
		if (target.CanOccludeCameraVision)
		{
			this.targetsThatCanOccludeCameraVision.Remove(target);
		}
	}

	public void AddCameraShot(CameraShot shot)
	{
		this.Shots.Add(shot);
		// Example with Duration 4, BaseDuration 4, EarlyEndTimeRatio 0.75 and LateEndTimeRatio
		// 1.25, starting from 0: preferred 4, early 4 − 4×0.25 = 3, late 4 + 4×0.25 = 5.
		this.NextShotPreferredStartTime += shot.Duration;
		this.NextShotEarlyStartTime = this.NextShotPreferredStartTime - shot.BaseDuration * (double)(1f - shot.Definition.EarlyEndTimeRatio);
		this.NextShotLateStartTime = this.NextShotPreferredStartTime + shot.BaseDuration * (double)(shot.Definition.LateEndTimeRatio - 1f);
		this.Duration += shot.Duration;
	}

	public virtual void AddCameraShot(CameraShot shot, double startTime)
	{
		if (this.Shots.Count > 0)
		{
			// If the requested start differs from the preferred one, the previous shot is
			// stretched or shortened to close the gap. For example, preferred 4 and start 4.5 turn
			// a previous duration of 4 into 4.5.
			double startTimeShift = startTime - this.NextShotPreferredStartTime;
			if (startTimeShift != 0.0)
			{
				double previousShotDuration = this.Shots[this.Shots.Count - 1].Duration;
				previousShotDuration += startTimeShift;
				this.Shots[this.Shots.Count - 1].SetDuration(previousShotDuration);
			}
		}
		this.Shots.Add(shot);
		// The next preferred start is measured from the explicit start time, not from the
		// accumulated value.
		this.NextShotPreferredStartTime = startTime + shot.Duration;
		this.NextShotEarlyStartTime = this.NextShotPreferredStartTime - shot.BaseDuration * (double)(1f - shot.Definition.EarlyEndTimeRatio);
		this.NextShotLateStartTime = this.NextShotPreferredStartTime + shot.BaseDuration * (double)(shot.Definition.LateEndTimeRatio - 1f);
		this.Duration += shot.Duration;
	}

	public void RemoveShot(CameraShot shotToRemove)
	{
		if (shotToRemove == null)
		{
			return;
		}
		// Duration is reduced only when the shot was actually in the list. The removed shot is not
		// disposed.
		if (this.Shots.Remove(shotToRemove))
		{
			this.Duration -= shotToRemove.Duration;
		}
	}

	/// <summary>
	/// Rebuilds Duration as the sum of the current shot durations.
	/// </summary>
	public void RefreshDuration()
	{
		this.Duration = 0.0;
		for (int i = 0; i < this.Shots.Count; i++)
		{
			this.Duration += this.Shots[i].Duration;
		}
	}

	public CameraParameters GetCameraParametersAtTime(double time)
	{
		double offsetFromTheStartOfFlightSequence = 0.0;
		CameraShot cameraShotAtTime = this.GetCameraShotAtTime(time, out offsetFromTheStartOfFlightSequence);
		if (cameraShotAtTime == null)
		{
			// With no shots, a fixed fallback is returned: 40, a zero position and the identity
			// rotation.
			return new CameraParameters(40f, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
		}
		// The shot is activated and the change handled only when the covering shot differs from
		// the last one.
		if (this.lastCameraShot != cameraShotAtTime)
		{
			cameraShotAtTime.OnBeingActivated();
			this.OnCurrentShotChanged(cameraShotAtTime);
		}
		// Despite its name, this is the time elapsed since the shot started.
		double keyStartTime = time - offsetFromTheStartOfFlightSequence;
		// Example: LateStartTimeRatio 0.1, an elapsed time of 2 and BaseDuration 4 give 0.1 + 0.5
		// = 0.6, clamped to [0,1].
		float timeRatio = UnityEngine.Mathf.Clamp01(cameraShotAtTime.LateStartTimeRatio + (float)(keyStartTime / cameraShotAtTime.BaseDuration));
		CameraParameters parameters = cameraShotAtTime.GetCameraParametersAtTime(timeRatio);
		this.CameraAlterationController.RemoveFinishedAlterations();
		// Update runs before the loop below starts this call's alterations.
		CameraParameters result = this.CameraAlterationController.Update(time, parameters);
		if (cameraShotAtTime != null && cameraShotAtTime.Definition.Alterations != null)
		{
			for (int i = 0; i < cameraShotAtTime.Definition.Alterations.Count; i++)
			{
				// The window scales the shot's actual Duration unless the alteration asks for the
				// definition's duration. Example: a shot starting at 10 with duration 4 and ratios
				// 0.25 to 0.5 gives the window [11, 12).
				double alterationBaseDuration = cameraShotAtTime.Duration;
				if (cameraShotAtTime.Definition.Alterations[i].TimeRatiosBasedOnTheoreticalDuration)
				{
					alterationBaseDuration = cameraShotAtTime.Definition.Duration;
				}
				double alterationStartTime = offsetFromTheStartOfFlightSequence + (double)cameraShotAtTime.Definition.Alterations[i].StartTimeRatio * alterationBaseDuration;
				if (alterationStartTime <= time)
				{
					double alterationEndTime = offsetFromTheStartOfFlightSequence + (double)cameraShotAtTime.Definition.Alterations[i].EndTimeRatio * alterationBaseDuration;
					if (time < alterationEndTime)
					{
						// Called on every call whose time falls in the window, and it receives the
						// unaltered shot parameters.
						this.CameraAlterationController.StartAlteration(cameraShotAtTime.Definition.Alterations[i], alterationStartTime, alterationEndTime, parameters);
					}
				}
			}
		}
		return result;
	}

	public void ClearAlterations()
	{
		this.CameraAlterationController.StopAllAlterations(true);
		this.CameraAlterationController.RemoveFinishedAlterations();
	}

	public double GetSequenceDuration()
	{
		double sequenceDuration = 0.0;
		for (int i = 0; i < this.Shots.Count; i++)
		{
			sequenceDuration += this.Shots[i].Duration;
		}
		return sequenceDuration;
	}

	/// <summary>
	/// Returns 0 both for the first shot and for a shot that is not in the list.
	/// </summary>
	public double GetCameraShotStartTime(CameraShot shot)
	{
		double accumulatedTime = 0.0;
		for (int i = 0; i < this.Shots.Count; i++)
		{
			if (this.Shots[i] == shot)
			{
				return accumulatedTime;
			}
			accumulatedTime += this.Shots[i].Duration;
		}
		return 0.0;
	}

	/// <summary>
	/// Boundaries belong to the earlier shot, and times past the end map to the last shot. With
	/// durations 3 and 4, time 3 gives the first shot (start 0), while times 5 and 9 both give the
	/// second shot (start 3).
	/// </summary>
	public CameraShot GetCameraShotAtTime(double time, out double shotStartTime)
	{
		shotStartTime = 0.0;
		if (this.Shots == null || this.Shots.Count == 0)
		{
			return null;
		}
		double accumulatedTime = 0.0;
		for (int i = 0; i < this.Shots.Count; i++)
		{
			shotStartTime = accumulatedTime;
			if (time <= accumulatedTime + this.Shots[i].Duration)
			{
				return this.Shots[i];
			}
			accumulatedTime += this.Shots[i].Duration;
		}
		return this.Shots[this.Shots.Count - 1];
	}

	public void BuildDirectorFromDefinition(DirectorDefinition definition)
	{
		// Existing shots are disposed and the timing is reset before the definition's shots are
		// appended end to end.
		this.ReleaseShots();
		this.CameraAlterationController.StopAllAlterations(true);
		if (definition.Shots != null)
		{
			for (int i = 0; i < definition.Shots.Count; i++)
			{
				this.AddCameraShot(new CameraShot(definition.Shots[i]));
			}
		}
	}

	protected void ReleaseShots()
	{
		for (int i = 0; i < this.Shots.Count; i++)
		{
			this.Shots[i].Dispose();
		}
		this.Shots.Clear();
		this.Duration = 0.0;
		this.NextShotPreferredStartTime = 0.0;
		this.NextShotEarlyStartTime = 0.0;
		this.NextShotLateStartTime = 0.0;
	}

	protected virtual void OnCurrentShotChanged(CameraShot currentShot)
	{
		this.CameraAlterationController.StopAllAlterations(true);
		// Previous targets are unflagged before the list is refilled. After the by-ref call the
		// list holds the new shot's targets, which are then flagged.
		for (int i = 0; i < this.lastCameraTargets.Count; i++)
		{
			this.lastCameraTargets[i].SetUsedByDirector(false);
		}
		currentShot.FillInvolvedTargetsList(ref this.lastCameraTargets);
		for (int j = 0; j < this.lastCameraTargets.Count; j++)
		{
			this.lastCameraTargets[j].SetUsedByDirector(true);
		}
		this.lastCameraShot = currentShot;
		if (this.CameraShotReceived != null)
		{
			this.CameraShotReceived(currentShot);
		}
	}

	protected virtual void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			// Shots are disposed and the controller is disposed and nulled, while registered
			// targets are only cleared from the list.
			this.ReleaseShots();
			this.AvailableTargets.Clear();
			if (this.CameraAlterationController != null)
			{
				this.CameraAlterationController.Dispose();
				this.CameraAlterationController = null;
			}
			this.disposed = true;
		}
	}

	protected bool disposed;

	protected CameraShot lastCameraShot;

	/// <summary>
	/// The subset of registered targets whose CanOccludeCameraVision was true when registered or
	/// unregistered.
	/// </summary>
	protected List<ICameraTarget> targetsThatCanOccludeCameraVision = new List<ICameraTarget>();

	private List<ICameraTarget> lastCameraTargets = new List<ICameraTarget>();
}
