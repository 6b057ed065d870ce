/*
 * Links one modifier descriptor to the descriptor holder passed with it and exposes both through
 * read-only properties. Dispose clears the two references, after which DescriptorHolder and
 * ModifierDescriptor return null.
 */
namespace Cyrotor.Unity.Simulation
{
	public class SimulationModifierProvider
	{
		internal SimulationModifierDescriptor InternalModifierDescriptor;

		internal SimulationDescriptorHolder InternalDescriptorHolder;

		public bool DisplayContent { get; set; }

		public SimulationDescriptorHolder DescriptorHolder
		{
			get
			{
				return InternalDescriptorHolder;
			}
		}

		public SimulationModifierDescriptor ModifierDescriptor
		{
			get
			{
				return InternalModifierDescriptor;
			}
		}

		public SimulationModifierProvider(SimulationDescriptorHolder descriptorHolder, SimulationModifierDescriptor modifierDescriptor)
		{
			InternalDescriptorHolder = descriptorHolder;
			InternalModifierDescriptor = modifierDescriptor;
		}

		~SimulationModifierProvider()
		{
		}

		public void Dispose()
		{
			InternalDescriptorHolder = null;
			InternalModifierDescriptor = null;
		}
	}
}
