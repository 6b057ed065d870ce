/*
 * Holds a modifier whose value is one operand, either a constant or a "$(Name)" property reference
 * read from the Value attribute. The setter stores a float or a StaticString handle through
 * SimulationHelpers.Evaluate. ComputeValue returns the constant or looks up the referenced
 * property on each call. The same handle is reported to operand visitors and registered as a
 * dependency of the target property.
 */
using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation.SimulationModifierDescriptors
{
	public class SingleSimulationModifierDescriptor : SimulationModifierDescriptor
	{
		/// <summary>
		/// A value of 0 means the modifier holds a constant in value.
		/// </summary>
		private int valuePropertyNameHandle;

		private float value;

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

		[XmlAttribute("Value")]
		public string Value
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
				// this.value is the field, while value alone is the incoming attribute text.
				SimulationHelpers.Evaluate(value, out this.value, out valuePropertyNameHandle);
			}
		}

		public override float ComputeValue(SimulationObject context, SimulationObject source, SimulationPropertyRefreshContext propertyRefreshContext)
		{
			if (valuePropertyNameHandle != 0)
			{
				return GetValueFromHandle(valuePropertyNameHandle, context, source, propertyRefreshContext);
			}
			return value;
		}

		internal override bool ForEachPropertyOperand(ForEachPropertyOperandFunction callback, SimulationObject context, SimulationModifierProvider provider)
		{
			// Returns false as soon as the base visit or the callback rejects. A constant operand
			// adds nothing beyond the base visit.
			if (!base.ForEachPropertyOperand(callback, context, provider))
			{
				return false;
			}
			if (valuePropertyNameHandle != 0)
			{
				return callback(valuePropertyNameHandle, context, provider);
			}
			return true;
		}

		internal override void UpdatePropertyDependence(SimulationObject modifierDestination, SimulationObject modifierSource, SimulationProperty targetProperty, bool add, SimulationModifierProvider provider)
		{
			if (valuePropertyNameHandle != 0)
			{
				// Only a reference needs a dependency, because a constant never changes.
				modifierSource.Unsafe_UpdatePropertyDependency(valuePropertyNameHandle, modifierDestination, targetProperty, add, provider);
			}
		}
	}
}
