/*
 * Keeps every live battle effect instance of one battle simulation. It creates instances by each
 * definition's stacking rule, advances them on each update, and cancels them when simulation
 * events meet their cancellation prerequisites. Effects that finish, by expiry or by cancellation,
 * are first gathered in finishedBattleEffects and only removed from activeBattleEffects at the end
 * of UpdateActiveBattleEffects. A dictionary keyed by event type lets the event handler look only
 * at effects that event could cancel. Dispose unsubscribes from the simulation's EventRaised.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

public class BattleEffectController : IDisposable
{
	public BattleSimulation BattleSimulation { get; private set; }

	public BattleEffectController(BattleSimulation battleSimulation)
	{
		this.BattleSimulation = battleSimulation;
		// The handler stays subscribed until Dispose, which keeps this controller reachable from
		// the simulation.
		this.BattleSimulation.EventRaised += this.BattleSimulation_EventRaised;
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	public void LaunchBattleEffect(BattleEffectDefinition battleEffectDefinition, IBattleSimulationEntity owner, IBattleSimulationEntity initiator, IBattleSimulationEntity target, IBattleSimulationEntity initiatorTarget, double startTime, IEncounterReportInstructionsContainer instructionsContainer)
	{
		// Stack always creates a new instance. Reset restarts the timers of an instance with the
		// same definition on the same target, and Ignore leaves that instance untouched; in both
		// cases no new instance is made.
		if (battleEffectDefinition.StackingBehaviour != BattleEffectDefinition.StackingBehaviourType.Stack)
		{
			BattleEffectApplicationContext activeBattleEffect = this.GetActiveBattleEffect(battleEffectDefinition, target.EncounterEntityGUID);
			if (activeBattleEffect != null)
			{
				if (battleEffectDefinition.StackingBehaviour == BattleEffectDefinition.StackingBehaviourType.Reset)
				{
					activeBattleEffect.ResetBattleEffect(startTime, instructionsContainer);
				}
				return;
			}
		}
		BattleEffectApplicationContext battleEffectApplicationContext = new BattleEffectApplicationContext(battleEffectDefinition, owner, initiator, target, initiatorTarget);
		battleEffectApplicationContext.StartBattleEffect(startTime, instructionsContainer);
		// The immediate update lets an effect with a duration of 0 finish at once: it is applied,
		// unapplied if its definition requires it, and never tracked.
		battleEffectApplicationContext.UpdateBattleEffect(startTime, instructionsContainer);
		if (battleEffectApplicationContext.State != BattleEffectState.Finished)
		{
			// Only effects still running are stored and indexed for cancellation events.
			this.activeBattleEffects.Add(battleEffectApplicationContext);
			this.OnActiveBattleEffectAdded(battleEffectApplicationContext);
		}
	}

	public void UpdateActiveBattleEffects(IEncounterReportInstructionsContainer instructionsContainer)
	{
		for (int i = 0; i < this.activeBattleEffects.Count; i++)
		{
			// An effect cancelled by an event since the last update is already finished and is not
			// updated again.
			if (!this.finishedBattleEffects.Contains(this.activeBattleEffects[i]))
			{
				this.activeBattleEffects[i].UpdateBattleEffect(this.BattleSimulation.CurrentTime, instructionsContainer);
			}
			// Finished effects are collected here rather than removed, so the indices of this loop
			// stay valid.
			if (this.activeBattleEffects[i].State == BattleEffectState.Finished)
			{
				this.OnActiveBattleEffectFinished(this.activeBattleEffects[i]);
			}
		}
		this.ClearFinishedBattleEffects();
	}

	private void OnActiveBattleEffectAdded(BattleEffectApplicationContext activeBattleEffect)
	{
		if (activeBattleEffect.BattleEffectDefinition.CancellationEventPrerequisites != null)
		{
			for (int i = 0; i < activeBattleEffect.BattleEffectDefinition.CancellationEventPrerequisites.Length; i++)
			{
				// The enum value is the dictionary key. A definition that lists the same event
				// type twice puts the context in that list twice, and OnActiveBattleEffectRemoved
				// balances this by removing it once per prerequisite.
				int eventType = (int)activeBattleEffect.BattleEffectDefinition.CancellationEventPrerequisites[i].EventType;
				List<BattleEffectApplicationContext> effectsForEvent = null;
				if (!this.activeBattleEffectsByCancellationEventPrerequisites.TryGetValue(eventType, out effectsForEvent))
				{
					effectsForEvent = new List<BattleEffectApplicationContext>();
					this.activeBattleEffectsByCancellationEventPrerequisites.Add(eventType, effectsForEvent);
				}
				effectsForEvent.Add(activeBattleEffect);
			}
		}
	}

	private void OnActiveBattleEffectRemoved(BattleEffectApplicationContext activeBattleEffect)
	{
		if (activeBattleEffect.BattleEffectDefinition.CancellationEventPrerequisites != null)
		{
			for (int i = 0; i < activeBattleEffect.BattleEffectDefinition.CancellationEventPrerequisites.Length; i++)
			{
				int eventType = (int)activeBattleEffect.BattleEffectDefinition.CancellationEventPrerequisites[i].EventType;
				List<BattleEffectApplicationContext> effectsForEvent = null;
				// Lists stay in the dictionary even when they empty, and the event handler returns
				// early on an empty list.
				if (this.activeBattleEffectsByCancellationEventPrerequisites.TryGetValue(eventType, out effectsForEvent))
				{
					effectsForEvent.Remove(activeBattleEffect);
				}
			}
		}
	}

	private BattleEffectApplicationContext GetActiveBattleEffect(BattleEffectDefinition battleEffectDefinition, GameEntityGUID targetEncounterGUID)
	{
		for (int i = 0; i < this.activeBattleEffects.Count; i++)
		{
			// Returns the first match. An effect cancelled by an event that waits for removal
			// until the next update is skipped.
			if (this.activeBattleEffects[i].BattleEffectDefinition == battleEffectDefinition && this.activeBattleEffects[i].Target.EncounterEntityGUID == targetEncounterGUID && !this.finishedBattleEffects.Contains(this.activeBattleEffects[i]))
			{
				return this.activeBattleEffects[i];
			}
		}
		return null;
	}

	private void ClearFinishedBattleEffects()
	{
		// Remove drops only the first occurrence, and each context appears in
		// finishedBattleEffects once because OnActiveBattleEffectFinished checks before adding it.
		for (int i = 0; i < this.finishedBattleEffects.Count; i++)
		{
			this.activeBattleEffects.Remove(this.finishedBattleEffects[i]);
		}
		this.finishedBattleEffects.Clear();
	}

	private void OnActiveBattleEffectFinished(BattleEffectApplicationContext finishedBattleEffect)
	{
		// The check keeps an effect that is cancelled and later seen as finished again from being
		// unindexed twice.
		if (!this.finishedBattleEffects.Contains(finishedBattleEffect))
		{
			this.finishedBattleEffects.Add(finishedBattleEffect);
			this.OnActiveBattleEffectRemoved(finishedBattleEffect);
		}
	}

	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			if (this.BattleSimulation != null)
			{
				this.BattleSimulation.EventRaised -= this.BattleSimulation_EventRaised;
				this.BattleSimulation = null;
			}
			// Effects waiting in finishedBattleEffects are still in this list until
			// ClearFinishedBattleEffects runs, so they are disposed here as well.
			for (int i = 0; i < this.activeBattleEffects.Count; i++)
			{
				this.activeBattleEffects[i].Dispose();
			}
			this.activeBattleEffects.Clear();
			this.activeBattleEffectsByCancellationEventPrerequisites.Clear();
			this.disposed = true;
		}
	}

	private void BattleSimulation_EventRaised(object sender, BattleSimulationEventRaisedEventArgs args)
	{
		List<BattleEffectApplicationContext> effectsForEvent = null;
		int type = (int)args.Event.Type;
		if (!this.activeBattleEffectsByCancellationEventPrerequisites.TryGetValue(type, out effectsForEvent))
		{
			return;
		}
		if (effectsForEvent.Count == 0)
		{
			return;
		}
		// Without an initiator, its type stays Undefined and its prerequisite context null, and
		// the same holds for the target below. These values are the same for every effect, so they
		// are computed once.
		EncounterEntityType encounterEntityType = EncounterEntityType.Undefined;
		PrerequisiteContext prerequisiteContext = null;
		if (args.Event.Initiator != null)
		{
			encounterEntityType = args.Event.Initiator.Type;
			prerequisiteContext = args.Event.Initiator.PrerequisiteContext;
		}
		EncounterEntityType targetEntityType = EncounterEntityType.Undefined;
		PrerequisiteContext targetPrerequisiteContext = null;
		if (args.Event.Target != null)
		{
			targetEntityType = args.Event.Target.Type;
			targetPrerequisiteContext = args.Event.Target.PrerequisiteContext;
		}
		// Goes over a copy because a cancellation removes the context from this same list, once
		// per matching prerequisite.
		BattleEffectApplicationContext[] effectsSnapshot = effectsForEvent.ToArray();
		for (int i = effectsSnapshot.Length - 1; i >= 0; i--)
		{
			BattleEffectApplicationContext battleEffectApplicationContext = effectsSnapshot[i];
			if (this.finishedBattleEffects.Contains(battleEffectApplicationContext))
			{
				continue;
			}
			if (battleEffectApplicationContext.BattleEffectDefinition.CancellationEventPrerequisites != null)
			{
				// Tags place the event's initiator relative to this effect: EffectInitiator if it
				// started the effect, EffectTarget if it is the effect's target, and both when one
				// entity is both.
				EncounterEntityTags encounterEntityTags = EncounterEntityTags.None;
				if (args.Event.Initiator != null)
				{
					if (args.Event.Initiator == battleEffectApplicationContext.Initiator)
					{
						encounterEntityTags |= EncounterEntityTags.EffectInitiator;
					}
					if (args.Event.Initiator == battleEffectApplicationContext.Target)
					{
						encounterEntityTags |= EncounterEntityTags.EffectTarget;
					}
				}
				EncounterEntityTags targetEntityTags = EncounterEntityTags.None;
				if (args.Event.Target != null)
				{
					if (args.Event.Target == battleEffectApplicationContext.Initiator)
					{
						targetEntityTags |= EncounterEntityTags.EffectInitiator;
					}
					if (args.Event.Target == battleEffectApplicationContext.Target)
					{
						targetEntityTags |= EncounterEntityTags.EffectTarget;
					}
				}
				for (int j = 0; j < battleEffectApplicationContext.BattleEffectDefinition.CancellationEventPrerequisites.Length; j++)
				{
					EncounterEventPrerequisiteDefinition encounterEventPrerequisiteDefinition = battleEffectApplicationContext.BattleEffectDefinition.CancellationEventPrerequisites[j];
					// The first matching prerequisite cancels the effect at the event's start
					// time, with the event passed as the instructions container.
					if (encounterEventPrerequisiteDefinition.CheckPrerequisites(args.Event.Type, encounterEntityType, encounterEntityTags, targetEntityType, targetEntityTags, prerequisiteContext, targetPrerequisiteContext))
					{
						battleEffectApplicationContext.CancelBattleEffect(args.Event.StartTime, args.Event);
						// Marking the effect finished unindexes it at once, but it stays in
						// activeBattleEffects until the next UpdateActiveBattleEffects.
						this.OnActiveBattleEffectFinished(battleEffectApplicationContext);
						break;
					}
				}
			}
		}
	}

	private bool disposed;

	private readonly List<BattleEffectApplicationContext> activeBattleEffects = new List<BattleEffectApplicationContext>();

	/// <summary>
	/// Effects that have finished but are still in activeBattleEffects; ClearFinishedBattleEffects
	/// empties it.
	/// </summary>
	private readonly List<BattleEffectApplicationContext> finishedBattleEffects = new List<BattleEffectApplicationContext>();

	/// <summary>
	/// Keyed by the integer value of an event type, each list holds the active effects whose
	/// definitions name that type in a cancellation prerequisite.
	/// </summary>
	private Dictionary<int, List<BattleEffectApplicationContext>> activeBattleEffectsByCancellationEventPrerequisites = new Dictionary<int, List<BattleEffectApplicationContext>>();
}
