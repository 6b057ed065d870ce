/*
 * Tracks one running instance of a battle effect definition on a target and drives its lifecycle
 * over simulation time. StartBattleEffect fixes the duration and applies the effect once.
 * UpdateBattleEffect is then called with the current time, and it either stops the effect when the
 * duration runs out or reapplies it on its frequency. The definition's ApplyEffect and
 * UnapplyEffect do the actual work, and they receive this context so they can read the owner,
 * initiator and target.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

public class BattleEffectApplicationContext : IDisposable
{
	public IBattleSimulationEntity Owner { get; private set; }

	public IBattleSimulationEntity Initiator { get; private set; }

	public IBattleSimulationEntity Target { get; private set; }

	public IBattleSimulationEntity InitiatorTarget { get; private set; }

	public BattleSimulation Simulation { get; private set; }

	public BattleEffectDefinition BattleEffectDefinition { get; private set; }

	public double StartTime { get; private set; }

	public double LastApplicationTime { get; private set; }

	public double Duration { get; private set; }

	public BattleEffectState State { get; private set; }

	public BattleEffectApplicationContext(BattleEffectDefinition battleEffectDefinition, IBattleSimulationEntity owner, IBattleSimulationEntity initiator, IBattleSimulationEntity target, IBattleSimulationEntity initiatorTarget)
	{
		if (battleEffectDefinition == null)
		{
			throw new ArgumentNullException("battleEffectDefinition");
		}
		this.BattleEffectDefinition = battleEffectDefinition;
		this.Owner = owner;
		this.Initiator = initiator;
		this.Target = target;
		this.InitiatorTarget = initiatorTarget;
		this.State = BattleEffectState.Undefined;
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	public void StartBattleEffect(double currentTime, IEncounterReportInstructionsContainer instructionsContainer)
	{
		this.State = BattleEffectState.Started;
		this.StartTime = currentTime;
		// A named duration property takes precedence and is read from the target's simulation
		// object at start; otherwise the definition's fixed value is used.
		StaticString durationPropertyName = this.BattleEffectDefinition.DurationPropertyName;
		if (durationPropertyName != null)
		{
			this.Duration = (double)this.Target.SimulationObject.GetPropertyValue(durationPropertyName);
		}
		else
		{
			this.Duration = (double)this.BattleEffectDefinition.Duration;
		}
		// State is still Started here, so the first application does not unapply anything first.
		this.ApplyBattleEffect(currentTime, instructionsContainer);
		this.State = BattleEffectState.Running;
	}

	public void ResetBattleEffect(double currentTime, IEncounterReportInstructionsContainer instructionsContainer)
	{
		// Restarts both timers without applying again, so the current application stays and the
		// duration counts from currentTime.
		this.State = BattleEffectState.Reset;
		this.StartTime = currentTime;
		this.LastApplicationTime = currentTime;
		this.State = BattleEffectState.Running;
	}

	public void CancelBattleEffect(double currentTime, IEncounterReportInstructionsContainer instructionsContainer)
	{
		this.StopBattleEffect(currentTime, instructionsContainer);
	}

	public void UpdateBattleEffect(double currentTime, IEncounterReportInstructionsContainer instructionsContainer)
	{
		// A negative duration never expires. Example: StartTime 10 and Duration 5 stop the effect
		// at any time of 15 or later, while Frequency 2 with LastApplicationTime 10 reapplies at
		// 12 or later. A duration of 0 stops at the first update.
		if (this.Duration >= 0.0 && currentTime >= this.StartTime + this.Duration)
		{
			this.StopBattleEffect(currentTime, instructionsContainer);
		}
		else if (this.BattleEffectDefinition.Frequency > 0f && currentTime >= this.LastApplicationTime + (double)this.BattleEffectDefinition.Frequency)
		{
			this.ApplyBattleEffect(currentTime, instructionsContainer);
		}
	}

	private void ApplyBattleEffect(double currentTime, IEncounterReportInstructionsContainer instructionsContainer)
	{
		// On a repeat application the previous application is undone before the effect is applied
		// again.
		if (this.State == BattleEffectState.Running)
		{
			this.BattleEffectDefinition.UnapplyEffect(this, instructionsContainer);
		}
		this.BattleEffectDefinition.ApplyEffect(this, instructionsContainer);
		this.LastApplicationTime = currentTime;
	}

	private void StopBattleEffect(double currentTime, IEncounterReportInstructionsContainer instructionsContainer)
	{
		this.State = BattleEffectState.Finished;
		// When HasToBeUnapplied is false, the effect stays in place after it finishes.
		if (this.BattleEffectDefinition.HasToBeUnapplied)
		{
			this.BattleEffectDefinition.UnapplyEffect(this, instructionsContainer);
		}
	}

	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		// The references are dropped so that the context no longer holds the entities.
		if (disposing)
		{
			this.Owner = null;
			this.Initiator = null;
			this.Target = null;
			this.InitiatorTarget = null;
			this.BattleEffectDefinition = null;
			this.Simulation = null;
			this.disposed = true;
		}
	}

	private bool disposed;
}
