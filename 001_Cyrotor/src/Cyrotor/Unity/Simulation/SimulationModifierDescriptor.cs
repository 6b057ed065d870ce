using System.ComponentModel;
using System.Threading;
using System.Xml.Serialization;
using UnityEngine;

namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// A modifier of a simulation descriptor: it changes the property TargetProperty of the objects
	/// that Path reaches from the object holding the descriptor, by Operation, with the value that
	/// the subclass computes. Modifiers of a property run by ascending Priority.
	/// </summary>
	public abstract class SimulationModifierDescriptor
	{
		private static int modifierCount;

		[XmlIgnore]
		public StaticString TargetPropertyName { get; internal set; }

		internal ModifierOperation InternalOperation;

		internal float InternalPriority;

		internal SimulationPath InternalPath = new SimulationPath(string.Empty);

		/// <summary>
		/// The operands are read on the modified object instead of on the object holding the
		/// descriptor.
		/// </summary>
		internal bool InternalSearchValueFromPath;

		/// <summary>
		/// The value depends on tags, so the modified property is refreshed when tags change.
		/// </summary>
		internal bool InternalNeedRefreshOnTagChanged;

		protected SimulationModifierDescriptor()
		{
			// The id only breaks ties in the order of the modifiers of one property.
			this.ModifierId = Interlocked.Increment(ref modifierCount);
			this.InternalOperation = ModifierOperation.Addition;
		}

		/// <summary>
		/// The modifiers of one priority run in this order. Flat sets the value and is the only
		/// modifier of its priority that applies; Force sets the value, and the other modifiers of its
		/// priority apply after it; Percent adds a part of the value reached by the lower priorities.
		/// The last names are the same operations under the names that some callers use.
		/// </summary>
		public enum ModifierOperation
		{
			Flat,
			Force,
			Addition,
			Subtraction,
			Multiplication,
			Division,
			Percent,
			Power,
			Add = Addition,
			Substract = Subtraction,
			Multiply = Multiplication,
			AddFactor = Percent,
			Override = Force,
		}

		/// <summary>
		/// Called on each property name that an operand reads; stops the walk when it returns false.
		/// </summary>
		public delegate bool ForEachPropertyOperandFunction(int propertyNameHandle, SimulationObject context, SimulationModifierProvider provider);

		[XmlIgnore]
		public int ModifierId { get; private set; }

		[XmlAttribute("Operation")]
		[DefaultValue(ModifierOperation.Addition)]
		public ModifierOperation Operation
		{
			get { return this.InternalOperation; }
			set { this.InternalOperation = value; }
		}

		[XmlIgnore]
		public SimulationPath Path
		{
			get { return this.InternalPath; }
		}

		[XmlAttribute("Priority")]
		[DefaultValue(0f)]
		public float Priority
		{
			get { return this.InternalPriority; }
			set { this.InternalPriority = value; }
		}

		[XmlAttribute("SearchValueFromPath")]
		[DefaultValue(false)]
		public bool SearchValueFromPath
		{
			get { return this.InternalSearchValueFromPath; }
			set { this.InternalSearchValueFromPath = value; }
		}

		[XmlAttribute("TargetProperty")]
		public string TargetProperty
		{
			get { return (string)this.TargetPropertyName; }
			set { this.TargetPropertyName = (StaticString)value; }
		}

		[XmlAttribute("TooltipHidden")]
		[DefaultValue(false)]
		public bool TooltipHidden { get; set; }

		[XmlAttribute("TooltipOverride")]
		public string TooltipOverride { get; set; }

		[XmlAttribute("Path")]
		public string XmlSerializablePath
		{
			get { return this.InternalPath.ToString(); }
			set { this.InternalPath = new SimulationPath(value ?? string.Empty); }
		}

		/// <summary>
		/// The value of the modifier; context is the modified object, source the object holding the
		/// descriptor.
		/// </summary>
		public abstract float ComputeValue(SimulationObject context, SimulationObject source, SimulationPropertyRefreshContext propertyRefreshContext);

		/// <summary>
		/// Applies the modifier to the value being computed and returns what it adds to it; a Force
		/// returns the value it sets.
		/// </summary>
		public float Process(SimulationPropertyRefreshContext propertyRefreshContext, SimulationModifierProvider provider, SimulationObject context)
		{
			float value = this.ComputeValue(context, provider.InternalDescriptorHolder.InternalContext, propertyRefreshContext);
			float current = propertyRefreshContext.InternalCurrentValue;
			float result = current;
			switch (this.InternalOperation)
			{
			case ModifierOperation.Force:
			case ModifierOperation.Flat:
				propertyRefreshContext.InternalCurrentValue = value;
				return value;
			case ModifierOperation.Addition:
				result = current + value;
				break;
			case ModifierOperation.Subtraction:
				result = current - value;
				break;
			case ModifierOperation.Multiplication:
				result = current * value;
				break;
			case ModifierOperation.Division:
				// Division by zero leaves the value unchanged.
				if (value != 0f)
				{
					result = current / value;
				}
				break;
			case ModifierOperation.Percent:
				result = current + propertyRefreshContext.InternalPercentBaseValue * value;
				break;
			case ModifierOperation.Power:
				result = Mathf.Pow(current, value);
				break;
			}
			propertyRefreshContext.InternalCurrentValue = result;
			return result - current;
		}

		/// <summary>
		/// Reads a referenced property, refreshed, on the modified object when the value is searched
		/// from the path, else on the object holding the descriptor.
		/// </summary>
		protected float GetValueFromHandle(int propertyNameHandle, SimulationObject context, SimulationObject source, SimulationPropertyRefreshContext propertyRefreshContext)
		{
			SimulationObject valueOwner = this.InternalSearchValueFromPath ? context : source;
			if (valueOwner == null)
			{
				return 0f;
			}
			return valueOwner.Unsafe_GetRefreshedPropertyValue(propertyNameHandle, propertyRefreshContext.InternalRequestId);
		}

		/// <summary>
		/// The base has no operand of its own.
		/// </summary>
		internal virtual bool ForEachPropertyOperand(ForEachPropertyOperandFunction callback, SimulationObject context, SimulationModifierProvider provider)
		{
			return true;
		}

		internal abstract void UpdatePropertyDependence(SimulationObject modifierDestination, SimulationObject modifierSource, SimulationProperty targetProperty, bool add, SimulationModifierProvider provider);
	}
}
