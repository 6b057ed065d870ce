/*
 * Describes a simulation property as read from XML: its name, base value, composition and rounding
 * modes, sealing and value bounds. The name is stored as an interned StaticString with its handle
 * cached. The bounds travel through string wrappers, so an unbounded maximum is written as an
 * empty attribute and an unbounded minimum as "Negative".
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation
{
	public class SimulationPropertyDescriptor
	{

		internal int InternalNameHandle;

		internal StaticString InternalName;

		/// <summary>
		/// XmlSerializer builds instances through this parameterless constructor, so these defaults
		/// apply to any attribute missing from the XML. The DefaultValue attributes below also let
		/// the serializer omit attributes that still hold these values.
		/// </summary>
		public SimulationPropertyDescriptor()
		{
			this.BaseValue = 0f;
			this.IsSealed = false;
			this.Composition = SimulationPropertyComposition.None;
			this.RoundingFunction = SimulationPropertyRoundingFunction.None;
			this.MinValue = 0f;
			this.MaxValue = float.MaxValue;
		}

		public SimulationPropertyDescriptor(string name)
		{
			this.InternalName = (StaticString)name;
			this.InternalNameHandle = this.InternalName.Handle;
		}

		[XmlAttribute]
		[System.ComponentModel.DefaultValue(0f)]
		public virtual float BaseValue { get; set; }

		[XmlAttribute(AttributeName="Composition")]
		[System.ComponentModel.DefaultValue(SimulationPropertyComposition.None)]
		public SimulationPropertyComposition Composition { get; set; }

		[XmlAttribute(AttributeName="RoundingFunction")]
		[System.ComponentModel.DefaultValue(SimulationPropertyRoundingFunction.None)]
		public SimulationPropertyRoundingFunction RoundingFunction { get; set; }

		[XmlAttribute]
		[System.ComponentModel.DefaultValue(false)]
		public virtual bool IsSealed { get; set; }

		[XmlAttribute]
		[System.ComponentModel.DefaultValue(false)]
		public bool IsSerializable { get; set; }

		[XmlIgnore]
		public virtual float MaxValue { get; private set; }

		[XmlIgnore]
		public virtual float MinValue { get; private set; }

		[XmlIgnore]
		public int NameHandle
		{
			get
			{
				return this.InternalNameHandle;
			}
		}

		[XmlAttribute(AttributeName = "Name")]
		public string XmlSerializableName
		{
			get
			{
				// Turns the cached handle back into its text. The setter interns the text and
				// caches its handle, so Name and NameHandle always agree.
				return StaticString.GetStringFromHandle(this.InternalNameHandle);
			}
			set
			{
				this.InternalName = (StaticString)value;
				this.InternalNameHandle = this.InternalName.Handle;
			}
		}

		[XmlAttribute(AttributeName = "MaxValue")]
		public virtual string XmlSerializableMaxValue
		{
			get
			{
				// An empty string stands for float.MaxValue, meaning no upper bound. Any other
				// maximum is written with the current culture.
				if (System.Math.Abs(this.MaxValue - float.MaxValue) < float.Epsilon)
				{
					return string.Empty;
				}
				return this.MaxValue.ToString();
			}
			set
			{
				if (value == string.Empty)
				{
					this.MaxValue = float.MaxValue;
				}
				else
				{
					float parsedMaxValue = 0f;
                    // If the text does not parse, parsedMaxValue stays at 0, so the maximum
                    // becomes 0.
                    float.TryParse(value, out parsedMaxValue);
					this.MaxValue = parsedMaxValue;
				}
			}
		}

		[XmlAttribute(AttributeName = "MinValue")]
		public virtual string XmlSerializableMinValue
		{
			get
			{
				// "Negative" stands for float.MinValue. Other minimums are written and read with
				// the invariant culture, and text that is neither form throws FormatException in
				// float.Parse.
				if (this.MinValue == float.MinValue)
				{
					return "Negative";
				}
				return this.MinValue.ToString(CultureInfo.InvariantCulture);
			}
			set
			{
				if (value == "Negative")
				{
					this.MinValue = float.MinValue;
				}
				else
				{
					this.MinValue = float.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture);
				}
			}
		}
	}
}
