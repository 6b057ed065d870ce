/*
 * Forwards each property update instruction to the entity. It then raises Health and Shield
 * changes again through the controller as UpdateHealth and UpdateShield events, passing the new
 * value and then the delta. That is the order both of those handlers read them. Every
 * UpdateProperty event is stopped, even when its parameter is missing or of the wrong type.
 */
using Cyrotor;

public class Alteration_UpdateProperty : Alteration
{
	public override Alteration.EventResponse HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (eventName == AlterationController.Events.UpdateProperty)
		{
			if (parameters.Length >= 1 && parameters[0] is EncounterReportInstruction_UpdateProperty)
			{
				EncounterReportInstruction_UpdateProperty encounterReportInstruction_UpdateProperty = parameters[0] as EncounterReportInstruction_UpdateProperty;
				// The generic callback runs for every property before any specialised event, so
				// the entity already holds the new value when those handlers run.
				this.Entity.OnUpdateSimulationProperty(encounterReportInstruction_UpdateProperty.PropertyName, encounterReportInstruction_UpdateProperty.NewValue, encounterReportInstruction_UpdateProperty.ValueDelta);
				if (encounterReportInstruction_UpdateProperty.PropertyName == Alteration_UpdateHealth.HealthPropertyName)
				{
					// Name matching uses the public constants of the health and shield
					// alterations, so renaming those properties there changes what is routed here.
					this.AlterationController.HandleEvent(AlterationController.Events.UpdateHealth, new object[]
					{
						encounterReportInstruction_UpdateProperty.NewValue,
						encounterReportInstruction_UpdateProperty.ValueDelta
					});
				}
				else if (encounterReportInstruction_UpdateProperty.PropertyName == Alteration_UpdateShield.ShieldPropertyName)
				{
					this.AlterationController.HandleEvent(AlterationController.Events.UpdateShield, new object[]
					{
						encounterReportInstruction_UpdateProperty.NewValue,
						encounterReportInstruction_UpdateProperty.ValueDelta
					});
				}
			}
			// Stopping here keeps the raw instruction from reaching later alterations.
			return Alteration.EventResponse.Stop;
		}
		return Alteration.EventResponse.Pass;
	}
}
