/*
 * Picks a participant of the EncounterRealizationEvent passed as the first extra parameter and
 * ignores the candidate list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class CameraTargetSelectionMethodDefinition_EncounterEntity : CameraTargetSelectionMethodDefinition
{
	[XmlAttribute("EventEntityRole")]
	public EncounterEventEntityRole EventEntityRole { get; set; }

	public override ICameraTarget GetCameraTarget(List<ICameraTarget> availabletargets, params object[] additionalParameters)
	{
		if (additionalParameters != null && additionalParameters.Length > 0 && additionalParameters[0] is EncounterRealizationEvent)
		{
			EncounterRealizationEvent encounterRealizationEvent = (EncounterRealizationEvent)additionalParameters[0];
			// Any role other than Initiator resolves to the event's Target.
			if (this.EventEntityRole == EncounterEventEntityRole.Initiator)
			{
				return encounterRealizationEvent.Initiator;
			}
			return encounterRealizationEvent.Target;
		}
		// Returned when there are no parameters or the first one is not an event.
		return null;
	}
}
