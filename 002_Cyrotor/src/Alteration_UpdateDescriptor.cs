/*
 * Turns descriptor instructions from UpdateDescriptor events into shield and entity state changes.
 * The shield-disabled descriptor becomes DeactivateShield or ReactivateShield events, and the
 * disabled-status descriptor becomes calls to OnEntityEnabled. A removal restores the state only
 * when the entity's simulation tags no longer hold that descriptor. Every UpdateDescriptor event
 * is stopped, even when its parameter is missing or of the wrong type.
 */
using Cyrotor;
using System;

public class Alteration_UpdateDescriptor : Alteration
{
	public override Alteration.EventResponse HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (eventName == AlterationController.Events.UpdateDescriptor)
		{
			if (parameters.Length >= 1 && parameters[0] is EncounterReportInstruction_Descriptor)
			{
				EncounterReportInstruction_Descriptor encounterReportInstruction_Descriptor = parameters[0] as EncounterReportInstruction_Descriptor;
				if (encounterReportInstruction_Descriptor.DescriptorName == ShieldData.ShieldStatusDisabledDescriptorName)
				{
					if (encounterReportInstruction_Descriptor.Action == EncounterReportInstruction_Descriptor.DescriptorAction.Add)
					{
						// The change is raised as a new event through the controller, so the
						// shield alteration carries it out.
						this.AlterationController.HandleEvent(AlterationController.Events.DeactivateShield, new object[0]);
					}
					else if (!this.Entity.SimulationObject.Tags.Contains(ShieldData.ShieldStatusDisabledDescriptorName))
					{
						// Reactivation happens only if the tag is gone, so the shield stays off
						// while the simulation still lists it as disabled.
						this.AlterationController.HandleEvent(AlterationController.Events.ReactivateShield, new object[0]);
					}
				}
				else if (encounterReportInstruction_Descriptor.DescriptorName == GalaxyEncounterEntity.DisabledStatusDescriptorName)
				{
					if (encounterReportInstruction_Descriptor.Action == EncounterReportInstruction_Descriptor.DescriptorAction.Add)
					{
						this.Entity.OnEntityEnabled(false);
					}
					else if (!this.Entity.SimulationObject.Tags.Contains(GalaxyEncounterEntity.DisabledStatusDescriptorName))
					{
						// As with shields, the entity is re-enabled only once the simulation tag
						// has been removed.
						this.Entity.OnEntityEnabled(true);
					}
				}
			}
			// Stop keeps the event from reaching later alterations once it has been handled here.
			return Alteration.EventResponse.Stop;
		}
		return Alteration.EventResponse.Pass;
	}
}
