/*
 * Places a shot around an encounter event so that the event's start falls EventStartTimeRatio of
 * the way through the shot. The placement is fitted into the allowed early/late window, and the
 * beginning may be trimmed through a late-start ratio when the ideal start is slightly too early.
 * After timing succeeds, the event's prerequisites and the keys' targets are checked, and every
 * failure is reported through invalidityTags. The event is expected as the first element of
 * additionalParameters. CouldBeValid is a coarser check that only asks whether any given entities
 * could satisfy the initiator and target filters.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[XmlRoot("Shot_EncounterEvent")]
[XmlType("Shot_EncounterEvent")]
public class CameraShotDefinition_EncounterEvent : CameraShotDefinition
{
	public CameraShotDefinition_EncounterEvent()
	{
		// By default the event lands at the middle of the shot.
		this.EventStartTimeRatio = 0.5f;
	}

	#region Properties

	[XmlAttribute("EventStartTimeRatio")]
	public float EventStartTimeRatio
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(EncounterRealizationEventPrerequisiteDefinition), ElementName = "EventPrerequisite")]
	public EncounterRealizationEventPrerequisiteDefinition EventPrerequisite
	{
		get;
		set;
	}

	#endregion

	#region Methods

	/// <summary>
	/// With no prerequisite, or with a filter left unset, that part passes. Each filter that is set
	/// needs at least one matching entity, and one entity may satisfy both filters.
	/// </summary>
	public override bool CouldBeValid(IGalaxyEncounterEntity directorOwner, IEnumerable<IGalaxyEncounterEntity> entities)
	{
		if (this.EventPrerequisite == null)
		{
			return true;
		}

		bool initiatorOk = true;
		if (this.EventPrerequisite.EventInitiatorFilter != null)
		{
			initiatorOk = false;

			foreach (IGalaxyEncounterEntity entity in entities)
			{
				EncounterEntityType entityType = entity.Type;
				EncounterEntityTags entityTags = EncounterEntity.GetEntityTags(entity, directorOwner);
				Cyrotor.Unity.Framework.PrerequisiteContext entityContext = entity.PrerequisiteContext;

				if (this.EventPrerequisite.EventInitiatorFilter.IsEntityValid(entityType, entityTags, entityContext))
				{
					initiatorOk = true;
					break;
				}
			}
		}

		if (!initiatorOk)
		{
			return false;
		}

		bool targetOk = true;
		if (this.EventPrerequisite.EventTargetFilter != null)
		{
			targetOk = false;

			foreach (IGalaxyEncounterEntity entity in entities)
			{
				EncounterEntityType entityType = entity.Type;
				EncounterEntityTags entityTags = EncounterEntity.GetEntityTags(entity, directorOwner);
				Cyrotor.Unity.Framework.PrerequisiteContext entityContext = entity.PrerequisiteContext;

				if (this.EventPrerequisite.EventTargetFilter.IsEntityValid(entityType, entityTags, entityContext))
				{
					targetOk = true;
					break;
				}
			}
		}

		return initiatorOk && targetOk;
	}

	public override double GetCameraShotStartTime(double preferredStartTime, double possibleEarlyStartTime, double possibleLateStartTime, out float lateStartTimeRatio, out CameraShotInvalidityTags invalidityTags, List<ICameraTarget> availableTargets, List<ICameraTarget> occlusionTargets, params object[] additionalParameters)
	{
		invalidityTags = CameraShotInvalidityTags.None;
		lateStartTimeRatio = 0f;

		double startTime = -1.0;

		// If the event is missing from the first slot, startTime stays -1 while invalidityTags
		// stays None, so the caller gets -1 with no reason tag.
		if (additionalParameters != null && additionalParameters.Length > 0 && additionalParameters[0] is EncounterRealizationEvent)
		{
			EncounterRealizationEvent eventInstance = (EncounterRealizationEvent)additionalParameters[0];

			// Time.
			double globalEventStartTime = eventInstance.StartTime;
			// For example, an event at 20 with a Duration of 5 and a ratio of 0.5 suggests 17.5.
			double suggestedStartTime = globalEventStartTime - Duration * EventStartTimeRatio;

			if (suggestedStartTime > possibleLateStartTime)
			{
				invalidityTags |= CameraShotInvalidityTags.TooLate;
			}
			else if (suggestedStartTime >= possibleEarlyStartTime)
			{
				startTime = suggestedStartTime;
			}
			else if (suggestedStartTime < possibleEarlyStartTime)
			{
				// This is the latest start the shot can be trimmed to. For example, 17.5 plus 5
				// times 0.15 is 18.25. With an early bound of 18, the shot is trimmed by 0.5/5=0.1
				// and starts at 18. With an early bound of 18.5 it is TooEarly instead.
				double suggestedEndTime = suggestedStartTime + Duration * LateStartTimeRatio;
				if (suggestedEndTime < possibleEarlyStartTime)
				{
					invalidityTags |= CameraShotInvalidityTags.TooEarly;
				}
				else
				{
					double suggestedLateStartTime = possibleEarlyStartTime - suggestedStartTime;
					lateStartTimeRatio = (float)(suggestedLateStartTime / Duration);

					startTime = possibleEarlyStartTime;
				}
			}

			// Timing failures return here, before any prerequisite is evaluated.
			if (invalidityTags != CameraShotInvalidityTags.None)
			{
				return -1.0;
			}

			// A missing initiator or target is passed on as Undefined, None and a null context.
			EncounterEntityType initiatorType = EncounterEntityType.Undefined;
			EncounterEntityTags initiatorTags = EncounterEntityTags.None;
			Cyrotor.Unity.Framework.PrerequisiteContext initiatorContext = null;
			if (eventInstance.Initiator != null)
			{
				initiatorType = eventInstance.Initiator.Type;
				initiatorTags = EncounterEntity.GetEntityTags(eventInstance.Initiator, eventInstance.DirectorOwner);
				initiatorContext = eventInstance.Initiator.PrerequisiteContext;
			}

			EncounterEntityType targetType = EncounterEntityType.Undefined;
			EncounterEntityTags targetTags = EncounterEntityTags.None;
			Cyrotor.Unity.Framework.PrerequisiteContext targetContext = null;
			if (eventInstance.Target != null)
			{
				targetType = eventInstance.Target.Type;
				targetTags = EncounterEntity.GetEntityTags(eventInstance.Target, eventInstance.DirectorOwner);
				targetContext = eventInstance.Target.PrerequisiteContext;
			}

			if (this.EventPrerequisite != null)
			{
				bool prerequisitesOk = this.EventPrerequisite.CheckPrerequisites(eventInstance.Name, initiatorType, initiatorTags, targetType, targetTags, initiatorContext, targetContext);

				if (prerequisitesOk)
				{
					// The keys are checked at preferredStartTime, while the value returned is the
					// computed startTime.
					if (!this.AreKeysValid(preferredStartTime, availableTargets, occlusionTargets, additionalParameters))
					{
						invalidityTags |= CameraShotInvalidityTags.InvalidTargetsForKeys;
					}
				}
				else
				{
					invalidityTags |= CameraShotInvalidityTags.EventPrerequisitesFailed;
				}
			}
			else if (!this.AreKeysValid(preferredStartTime, availableTargets, occlusionTargets, additionalParameters))
			{
				invalidityTags |= CameraShotInvalidityTags.InvalidTargetsForKeys;
			}
		}

		if (invalidityTags != CameraShotInvalidityTags.None)
		{
			return -1.0;
		}

		// Reached only with no tags set, so the result is the suggested start or the early bound.
		return startTime;
	}

	#endregion
}
