/// <summary>
/// Ends the modifier when a named simulation descriptor is added to or removed from the context's
/// simulation object, as chosen by Action. The descriptor name comes from XML through a string
/// property. Bind hooks DescriptorCollectionChanged when the context is a SimulationObjectWrapper
/// and otherwise unbinds at once without logging. Unbind checks both context and its entity for
/// null, so a second Unbind does not dereference null.
/// </summary>
public class PopulationEventModifierStoppingCondition_SimulationDescriptorChange : PopulationEventModifierStoppingCondition
{
	public override bool IsContextBased
	{
		get
		{
			return true;
		}
	}

	[global::System.Xml.Serialization.XmlAttribute("Action")]
	public global::System.ComponentModel.CollectionChangeAction Action { get; set; }

	[global::System.Xml.Serialization.XmlAttribute("DescriptorName")]
	public string XmlSerializableDescriptorName
	{
		get
		{
			return this.DescriptorName;
		}
		set
		{
			this.DescriptorName = value;
		}
	}

	[global::System.Xml.Serialization.XmlIgnore]
	public global::Cyrotor.StaticString DescriptorName { get; private set; }

	public override void Bind(PopulationEventModifier populationEventModifier, PopulationEventRaisingContext populationEventRaisingContext)
	{
		base.Bind(populationEventModifier, populationEventRaisingContext);
		global::Cyrotor.Unity.Simulation.SimulationObjectWrapper simulationObjectWrapper = this.context.Context as global::Cyrotor.Unity.Simulation.SimulationObjectWrapper;
		if (simulationObjectWrapper == null)
		{
			this.Unbind();
			return;
		}
		simulationObjectWrapper.DescriptorCollectionChanged += this.SimulationObjectWrapper_DescriptorCollectionChanged;
	}

	public override void Unbind()
	{
		if (this.context != null && this.context.Context != null)
		{
			global::Cyrotor.Unity.Simulation.SimulationObjectWrapper simulationObjectWrapper = this.context.Context as global::Cyrotor.Unity.Simulation.SimulationObjectWrapper;
			if (simulationObjectWrapper != null)
			{
				simulationObjectWrapper.DescriptorCollectionChanged -= this.SimulationObjectWrapper_DescriptorCollectionChanged;
			}
		}
		base.Unbind();
	}

	private void SimulationObjectWrapper_DescriptorCollectionChanged(object sender, global::System.ComponentModel.CollectionChangeEventArgs e)
	{
		// Events carrying no element are ignored, so the cast below only receives non-null values.
		if (e.Element == null)
		{
			return;
		}
		// Direct cast: an element of another type would throw InvalidCastException here.
		global::Cyrotor.Unity.Simulation.SimulationDescriptor simulationDescriptor = (global::Cyrotor.Unity.Simulation.SimulationDescriptor)e.Element;
		// Both the action and the descriptor name must match; adding the named descriptor does not
		// end a modifier configured for Remove.
		if (e.Action == this.Action && simulationDescriptor.Name == this.DescriptorName)
		{
			base.RequestModifierEnd();
		}
	}
}
