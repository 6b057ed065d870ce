/*
 * Holds a modifier that combines two operands with one arithmetic operation, each operand being
 * either a constant or a named property reference. The Left and Right setters run their text
 * through SimulationHelpers.Evaluate, which stores a float or a nonzero StaticString handle. The
 * getters rebuild the "$(Name)" or invariant-number form, so serialization round-trips. At compute
 * time, referenced operands are resolved through GetValueFromHandle against the context and source
 * objects before the operation is applied. The same handles are reported to operand visitors and
 * registered as dependencies of the target property.
 */
using System.Globalization;
using System.Xml.Serialization;
using UnityEngine;

namespace Cyrotor.Unity.Simulation.SimulationModifierDescriptors
{
	public class BinarySimulationModifierDescriptor : SimulationModifierDescriptor
	{
		/// <summary>
		/// Nonzero when the left operand names a property, in which case leftValue is ignored.
		/// </summary>
		private int leftPropertyNameHandle;

		private float leftValue;

		private int rightPropertyNameHandle;

		private float rightValue;

		private SimulationModifierDescriptor.ModifierOperation binaryOperation;

		[XmlAttribute("BinaryOperation")]
		public SimulationModifierDescriptor.ModifierOperation BinaryOperation
		{
			get
			{
				return binaryOperation;
			}
			set
			{
				binaryOperation = value;
			}
		}

		[XmlAttribute("Left")]
		public string Left
		{
			get
			{
				if (leftPropertyNameHandle != 0)
				{
					// Rebuilds the reference syntax the setter accepts, so writing "$(Food)" reads
					// back as "$(Food)".
					return "$(" + StaticString.GetStringFromHandle(leftPropertyNameHandle) + ")";
				}
				// The invariant culture keeps "." as the decimal point, so the text parses back to
				// the same value.
				return leftValue.ToString(CultureInfo.InvariantCulture);
			}
			set
			{
				SimulationHelpers.Evaluate(value, out leftValue, out leftPropertyNameHandle);
			}
		}

		[XmlIgnore]
		public bool IsLeftValueFloat
		{
			get
			{
				return leftPropertyNameHandle == 0;
			}
		}

		[XmlIgnore]
		public int LeftValueAsStaticStringHandle
		{
			get
			{
				return leftPropertyNameHandle;
			}
		}

		[XmlIgnore]
		public float LeftValueAsFloat
		{
			get
			{
				return leftValue;
			}
		}

		[XmlAttribute("Right")]
		public string Right
		{
			get
			{
				if (rightPropertyNameHandle != 0)
				{
					return "$(" + StaticString.GetStringFromHandle(rightPropertyNameHandle) + ")";
				}
				return rightValue.ToString(CultureInfo.InvariantCulture);
			}
			set
			{
				SimulationHelpers.Evaluate(value, out rightValue, out rightPropertyNameHandle);
			}
		}

		[XmlIgnore]
		public bool IsRightValueFloat
		{
			get
			{
				return rightPropertyNameHandle == 0;
			}
		}

		[XmlIgnore]
		public int RightValueAsStaticStringHandle
		{
			get
			{
				return rightPropertyNameHandle;
			}
		}

		[XmlIgnore]
		public float RightValueAsFloat
		{
			get
			{
				return rightValue;
			}
		}

		public override float ComputeValue(SimulationObject context, SimulationObject source, SimulationPropertyRefreshContext propertyRefreshContext)
		{
			float leftOperand = 0f;
			// Handle 0 selects the stored constant. Otherwise the named property is looked up on
			// every call, so the result follows its current value.
			leftOperand = ((leftPropertyNameHandle == 0) ? leftValue : GetValueFromHandle(leftPropertyNameHandle, context, source, propertyRefreshContext));
			float rightOperand = 0f;
			rightOperand = ((rightPropertyNameHandle == 0) ? rightValue : GetValueFromHandle(rightPropertyNameHandle, context, source, propertyRefreshContext));
			float result = 0f;
			switch (binaryOperation)
			{
			case SimulationModifierDescriptor.ModifierOperation.Addition:
				result = leftOperand + rightOperand;
				break;
			case SimulationModifierDescriptor.ModifierOperation.Subtraction:
				result = leftOperand - rightOperand;
				break;
			case SimulationModifierDescriptor.ModifierOperation.Multiplication:
				result = leftOperand * rightOperand;
				break;
			case SimulationModifierDescriptor.ModifierOperation.Division:
				// A zero divisor leaves result at 0 instead of giving infinity or NaN, so 6 / 0
				// yields 0.
				if (rightOperand != 0f)
				{
					result = leftOperand / rightOperand;
				}
				break;
			case SimulationModifierDescriptor.ModifierOperation.Power:
				result = Mathf.Pow(leftOperand, rightOperand);
				break;
			// Percent applies the same multiplication as Multiplication with the right operand
			// used as-is, so 200 with 0.1 gives 20.
			case SimulationModifierDescriptor.ModifierOperation.Percent:
				result = leftOperand * rightOperand;
				break;
			default:
				// Unknown operations are logged, and the method returns 0.
				Diagnostics.LogError("Not supported operation {0}.", binaryOperation);
				break;
			}
			return result;
		}

		internal override bool ForEachPropertyOperand(ForEachPropertyOperandFunction callback, SimulationObject owner, SimulationModifierProvider provider)
		{
			// The base visit runs first. A false return from it or from a callback stops the walk,
			// and the left operand is visited before the right.
			if (!base.ForEachPropertyOperand(callback, owner, provider))
			{
				return false;
			}
			if (leftPropertyNameHandle != 0 && !callback(leftPropertyNameHandle, owner, provider))
			{
				return false;
			}
			if (rightPropertyNameHandle != 0)
			{
				return callback(rightPropertyNameHandle, owner, provider);
			}
			return true;
		}

		internal override void UpdatePropertyDependence(SimulationObject modifierDestination, SimulationObject modifierSource, SimulationProperty targetProperty, bool add, SimulationModifierProvider provider)
		{
			// Both references are registered on the modifier's source object, pointing at the
			// destination object and target property. With add set to false, the same calls remove
			// those registrations.
			if (rightPropertyNameHandle != 0)
			{
				modifierSource.Unsafe_UpdatePropertyDependency(rightPropertyNameHandle, modifierDestination, targetProperty, add, provider);
			}
			if (leftPropertyNameHandle != 0)
			{
				modifierSource.Unsafe_UpdatePropertyDependency(leftPropertyNameHandle, modifierDestination, targetProperty, add, provider);
			}
		}
	}
}
