/*
 * Holds a modifier whose value is a multiplier times the number of objects matched by a simulation
 * path from the context. The multiplier comes from the Multiplier attribute and may be a constant
 * or a "$(Name)" property reference. The path is built from the CountPath attribute text. Because
 * the matched objects depend on tags, the constructor flags the descriptor for tag-triggered
 * refresh. The dependence update keeps a per-property counter of such modifiers alongside the
 * usual dependency on the multiplier reference.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation.SimulationModifierDescriptors
{
	public class CountSimulationModifierDescriptor : SimulationModifierDescriptor
	{
		private int valuePropertyNameHandle;

		private float value;

		private SimulationPath countPath;

		[XmlIgnore]
		public SimulationPath CountPath
		{
			get
			{
				return countPath;
			}
			set
			{
				countPath = value;
			}
		}

		[XmlIgnore]
		public bool IsValueFloat
		{
			get
			{
				return valuePropertyNameHandle == 0;
			}
		}

		[XmlIgnore]
		public float ValueAsFloat
		{
			get
			{
				return value;
			}
		}

		[XmlIgnore]
		public int ValueAsStaticStringHandle
		{
			get
			{
				return valuePropertyNameHandle;
			}
		}

		[XmlAttribute("Multiplier")]
		[DefaultValue("1")]
		public string Multiplier
		{
			get
			{
				if (valuePropertyNameHandle != 0)
				{
					return "$(" + StaticString.GetStringFromHandle(valuePropertyNameHandle) + ")";
				}
				return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			set
			{
				// Inside a setter, value is the incoming text, so this.value names the field that
				// receives the parsed float.
				SimulationHelpers.Evaluate(value, out this.value, out valuePropertyNameHandle);
			}
		}

		[XmlAttribute("CountPath")]
		public string XmlSerializableCountPath
		{
			get
			{
				return CountPath.ToString();
			}
			set
			{
				// Each assignment builds a new SimulationPath from the attribute text.
				CountPath = new SimulationPath(value);
			}
		}

		public CountSimulationModifierDescriptor()
		{
			// Starting from "1" makes an omitted attribute act as a multiplier of 1. It also
			// matches the DefaultValue, so XmlSerializer leaves a constant 1 out of the written
			// XML.
			Multiplier = "1";
			// Marks the descriptor for refresh when tags change, since the count of matched
			// objects can change with them.
			base.InternalNeedRefreshOnTagChanged = true;
		}

		public override float ComputeValue(SimulationObject context, SimulationObject source, SimulationPropertyRefreshContext propertyRefreshContext)
		{
			float multiplier = value;
			if (valuePropertyNameHandle != 0)
			{
				multiplier = GetValueFromHandle(valuePropertyNameHandle, context, source, propertyRefreshContext);
			}
			float count = countPath.CountValidatedObjects(context);
			// With a multiplier of 2 and three validated objects along the path, the result is 6.
			float result = multiplier * count;
			return result;
		}

		internal override bool ForEachPropertyOperand(ForEachPropertyOperandFunction callback, SimulationObject owner, SimulationModifierProvider provider)
		{
			// Unlike the other descriptors, this does not stop early. The &= always runs the
			// callback for the multiplier reference, even when the base visit returned false, and
			// the combined result is returned.
			bool result = base.ForEachPropertyOperand(callback, owner, provider);
			if (valuePropertyNameHandle != 0)
			{
				result &= callback(valuePropertyNameHandle, owner, provider);
			}
			return result;
		}

		internal override void UpdatePropertyDependence(SimulationObject targetPropertyContext, SimulationObject sourcePropertyContext, SimulationProperty simulationProperty, bool add, SimulationModifierProvider provider)
		{
			// Counts tag-refreshing modifiers on the property, and registers a dependency on the
			// multiplier reference. Every add must be paired with a remove, or the count
			// drifts.
			if (add)
			{
				simulationProperty.ModifierWithTagRefreshCount++;
			}
			else
			{
				simulationProperty.ModifierWithTagRefreshCount--;
			}
			if (valuePropertyNameHandle != 0)
			{
				sourcePropertyContext.Unsafe_UpdatePropertyDependency(valuePropertyNameHandle, targetPropertyContext, simulationProperty, add, provider);
			}
		}
	}
}
