/*
 * Describes a property whose bounds are given as expressions: SimulationHelpers.Evaluate turns
 * Maximum and Minimum into PrecomputedMaximum and PrecomputedMinimum. When read back, a
 * StaticString result is wrapped as "$(name)" and any other result is written with ToString.
 * IsSealed is fixed to true and is not read from XML.
 */
using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation
{
	public class SimulationPropertyDescriptor_Proportional : SimulationPropertyDescriptor
	{
		/// <summary>
		/// The bounds default to boxed floats 1 and 0, and StartingRatio defaults to 1.
		/// </summary>
		public SimulationPropertyDescriptor_Proportional()
		{
			this.StartingRatio = 1f;
			this.PrecomputedMaximum = 1f;
			this.PrecomputedMinimum = 0f;
		}

		[XmlIgnore]
		public override bool IsSealed
		{
			get
			{
				return true;
			}
		}

		[XmlAttribute]
		public string Maximum
		{
			get
			{
				if (this.PrecomputedMaximum is StaticString)
				{
					return "$(" + this.PrecomputedMaximum.ToString() + ")";
				}
				return this.PrecomputedMaximum.ToString();
			}
			set
			{
				// Only the evaluated object is kept, so the getter rebuilds the text from that
				// object rather than returning the original string.
				this.PrecomputedMaximum = SimulationHelpers.Evaluate(value);
			}
		}

		[XmlAttribute]
		public string Minimum
		{
			get
			{
				if (this.PrecomputedMinimum is StaticString)
				{
					return "$(" + this.PrecomputedMinimum.ToString() + ")";
				}
				return this.PrecomputedMinimum.ToString();
			}
			set
			{
				this.PrecomputedMinimum = SimulationHelpers.Evaluate(value);
			}
		}

		[XmlIgnore]
		public object PrecomputedMaximum { get; private set; }

		[XmlIgnore]
		public object PrecomputedMinimum { get; private set; }

		[XmlAttribute]
		public float StartingRatio { get; set; }
	}
}
