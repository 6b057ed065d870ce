/*
 * Describes a planet resource reserve loaded from XML: the four property names it uses and a list
 * of levels. Each level holds a condition formula and the descriptors it controls.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

public class PlanetReserveDefinition : DatatableElement
{
	public PlanetReserveDefinition()
	{
	}

	[XmlElement(Type = typeof(PlanetReserveDefinition.ReserveLevelDefinition), ElementName = "ResourceLevel")]
	public PlanetReserveDefinition.ReserveLevelDefinition[] ReserveLevels { get; set; }

	[XmlAttribute("StockProperty")]
	public string StockPropertyName;

	[XmlAttribute("PerTurnProperty")]
	public string PerTurnPropertyName;

	[XmlAttribute("MinimumProperty")]
	public string MinimumPropertyName;

	[XmlAttribute("MaximumProperty")]
	public string MaximumPropertyName;

	private static readonly InterpreterContext InterpreterContext = new InterpreterContext();

	public class ReserveLevelDefinition
	{
		public ReserveLevelDefinition()
		{
		}

		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlElement(Type = typeof(string), ElementName = "Condition")]
		public string Condition
		{
			get
			{
				return this.condition;
			}
			set
			{
				// The raw text is stored first and then tokenized into reverse Polish notation, so
				// a malformed formula throws while the data is being loaded.
				this.condition = value;
				try
				{
					this.conditionTokens = Interpreter.TokenizeToReversePolishNotation(value);
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
		public SimulationDescriptorReference[] Descriptors { get; set; }

		/// <summary>
		/// Returns false when no condition was set. Otherwise it evaluates the condition with the
		/// object registered under the name Planet. The result must be a bool, or the cast throws.
		/// </summary>
		public bool CanEnableDescriptor(SimulationObject simulationObject)
		{
			bool result = false;
			if (this.conditionTokens != null)
			{
				// The lock is needed because every level shares one static context. It makes the
				// register, execute and clear steps atomic across threads.
				lock (PlanetReserveDefinition.InterpreterContext)
				{
					PlanetReserveDefinition.InterpreterContext.Register(PlanetReserveDefinition.ReserveLevelDefinition.SimulationObjectNameInFormula, simulationObject);
					result = (bool)Interpreter.Execute(this.conditionTokens, PlanetReserveDefinition.InterpreterContext);
					PlanetReserveDefinition.InterpreterContext.Clear();
				}
			}
			return result;
		}

		[XmlIgnore]
		private static readonly StaticString SimulationObjectNameInFormula = "Planet";

		private object[] conditionTokens;

		private string condition;
	}
}
