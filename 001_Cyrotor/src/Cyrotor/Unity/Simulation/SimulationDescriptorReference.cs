using Cyrotor.Unity.Xml;

namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// The name of a simulation descriptor in a definition, resolved in the descriptor database.
	/// </summary>
	public class SimulationDescriptorReference : XmlNamedReference
	{
		public SimulationDescriptorReference()
		{
		}

		public SimulationDescriptorReference(string reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Resolves the reference once: a descriptor already in the cache is returned as it is.
		/// </summary>
		public static SimulationDescriptor GetSimulationDescriptorFromXmlReference(SimulationDescriptorReference xmlReference, ref SimulationDescriptor cache)
		{
			return XmlNamedReference.GetInstanceFromXmlReference<SimulationDescriptor>(xmlReference, ref cache);
		}

		/// <summary>
		/// Resolves the references once, in their order: a cache already filled is returned as it is.
		/// </summary>
		public static SimulationDescriptor[] GetSimulationDescriptorsFromXmlReferences(SimulationDescriptorReference[] xmlReferences, ref SimulationDescriptor[] cache)
		{
			return XmlNamedReference.GetInstancesFromXmlReferences<SimulationDescriptor>(xmlReferences, ref cache);
		}
	}
}
