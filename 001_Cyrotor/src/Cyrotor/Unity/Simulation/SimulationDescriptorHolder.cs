namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// A descriptor as added to one object (its context), with one provider per modifier of the
	/// descriptor: the providers are what the modified properties hold.
	/// </summary>
	public class SimulationDescriptorHolder
	{
		internal SimulationObject InternalContext;

		public SimulationDescriptorHolder(SimulationObject context, SimulationDescriptor descriptor)
		{
			this.InternalContext = context;
			this.Descriptor = descriptor;
			SimulationModifierDescriptor[] modifierDescriptors = descriptor.SimulationModifierDescriptors;
			if (modifierDescriptors != null)
			{
				this.Providers = new SimulationModifierProvider[modifierDescriptors.Length];
				for (int i = 0; i < modifierDescriptors.Length; i++)
				{
					this.Providers[i] = new SimulationModifierProvider(this, modifierDescriptors[i]);
				}
			}
		}

		public SimulationObject Context
		{
			get { return this.InternalContext; }
		}

		public SimulationDescriptor Descriptor { get; private set; }

		public SimulationModifierProvider[] Providers { get; private set; }

		public void Dispose()
		{
			if (this.Providers != null)
			{
				for (int i = 0; i < this.Providers.Length; i++)
				{
					this.Providers[i].Dispose();
				}
				this.Providers = null;
			}
			this.InternalContext = null;
			this.Descriptor = null;
		}
	}
}
