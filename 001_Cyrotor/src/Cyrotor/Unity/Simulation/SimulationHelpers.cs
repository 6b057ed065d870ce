/*
 * Turns modifier text from XML attributes into either a numeric constant or a named property
 * reference, and picks the concrete simulation property class for a descriptor. Text starting with
 * "$" is read as a "$(Name)" reference. Other text is parsed as a float, and text that is neither
 * is kept as a name after a warning. The modifier descriptors call the out-parameter overload from
 * their attribute setters, so a handle of 0 afterwards means the value is a plain number.
 */
using System;
using System.Globalization;
using Cyrotor.Unity.Simulation.Properties;

namespace Cyrotor.Unity.Simulation
{
	public class SimulationHelpers
	{
		/// <summary>
		/// Only one output ends up meaningful: a nonzero handle for a reference, or the parsed
		/// float with handle 0. Both start at zero, so no earlier value survives.
		/// </summary>
		internal static void Evaluate(string binding, out float floatValue, out int staticStringHandle)
		{
			floatValue = 0f;
			staticStringHandle = 0;
			if (!string.IsNullOrEmpty(binding))
			{
				binding = binding.Trim();
				if (binding.StartsWith("$"))
				{
					int closeIndex = binding.IndexOf(")", 2);
					if (closeIndex == -1)
					{
						closeIndex = binding.Length - 1;
					}
					// Searching from index 2 skips the "$(" prefix, so for "$(Food)" closeIndex is
					// 6 and Substring(2, 4) gives "Food". Without a ")", the position of the final
					// character is used as the end.
					binding = binding.Substring(2, closeIndex - 2);
					staticStringHandle = StaticString.GetHandleFromString(binding);
					return;
				}
				float parsedValue = 0f;
				// NumberStyles.Any with the invariant culture accepts signs, exponents and
				// thousands separators and always reads "." as the decimal point, so "1.5" parses
				// the same on every machine.
				if (float.TryParse(binding, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue))
				{
					floatValue = parsedValue;
					return;
				}
			}
			// Reached for null, empty or unparsable text. The trimmed text itself becomes the
			// property name, and floatValue stays 0.
			Diagnostics.LogWarning("Cannot convert the modifier value to float. Value = '{0}'. Try to use the notation $({0}) instead.", binding);
			staticStringHandle = StaticString.GetHandleFromString(binding);
		}

		/// <summary>
		/// Follows the same rules as the overload above, but returns a boxed float or a new
		/// StaticString instead of splitting them into outputs.
		/// </summary>
		internal static object Evaluate(string binding)
		{
			if (!string.IsNullOrEmpty(binding))
			{
				binding = binding.Trim();
				if (binding.StartsWith("$"))
				{
					int closeIndex = binding.IndexOf(")", 2);
					if (closeIndex == -1)
					{
						closeIndex = binding.Length - 1;
					}
					binding = binding.Substring(2, closeIndex - 2);
					return new StaticString(binding);
				}
				float result = 0f;
				if (float.TryParse(binding, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
				{
					return result;
				}
			}
			Diagnostics.LogWarning("Cannot convert the modifier value to float. Value = '{0}'. Try to use the notation $({0}) instead.", binding);
			return new StaticString(binding);
		}

		internal static SimulationProperty CreateSimulationProperty(SimulationPropertyDescriptor propertyDescriptor, SimulationObject context)
		{
			// Proportional descriptors are checked first and are the only kind given the context
			// object.
			if (propertyDescriptor is SimulationPropertyDescriptor_Proportional)
			{
				return new SimulationProperty_Proportional(propertyDescriptor as SimulationPropertyDescriptor_Proportional, context);
			}
			// float.MinValue and float.MaxValue act as "no bound" markers. A descriptor with
			// MinValue 0 and MaxValue float.MaxValue gets the min-only variant.
			bool hasMin = propertyDescriptor.MinValue != float.MinValue;
			bool hasMax = propertyDescriptor.MaxValue != float.MaxValue;
			if (hasMin && hasMax)
			{
				return new SimulationProperty_PropertyWithMinAndMax(propertyDescriptor);
			}
			if (hasMin)
			{
				return new SimulationProperty_PropertyWithMin(propertyDescriptor);
			}
			if (hasMax)
			{
				return new SimulationProperty_PropertyWithMax(propertyDescriptor);
			}
			return new SimulationProperty_DefaultProperty(propertyDescriptor);
		}
	}
}
