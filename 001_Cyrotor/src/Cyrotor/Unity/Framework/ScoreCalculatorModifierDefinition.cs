/*
 * Describes one kind of score modifier as loaded through XML serialization. It holds the name and
 * category, the curve, the per-name caps on cumulative value and per-turn trend, the number of
 * turns the curve spans, and the score axis the curve is mapped onto. Name and Category are
 * StaticString values exposed as string XML attributes through proxy properties.
 */
namespace Cyrotor.Unity.Framework
{
	using System.Xml;
	using System.Xml.Serialization;
	using Cyrotor.Unity.Xml;

	[XmlRoot("DiplomaticRelationScoreModifier")]
	[XmlType("DiplomaticRelationScoreModifier")]
	public class ScoreCalculatorModifierDefinition : IDatatableElement
	{
		private AnimationCurve animationCurve;

		/// <summary>
		/// XmlSerializer requires a parameterless constructor.
		/// </summary>
		public ScoreCalculatorModifierDefinition()
		{
		}

		/// <summary>
		/// The trend bounds come minimum first, while the value bounds come maximum first.
		/// </summary>
		public ScoreCalculatorModifierDefinition(StaticString name, StaticString category, AnimationCurve curve, float maximumCumulativeValue, float minimumCumulativeValue, float minimumCumulativeTrendValue, float maximumCumulativeTrendValue, int minimumTurnDuration, float scoreAxisMinimumValue, float scoreAxisMaximumValue)
		{
			this.Name = name;
			this.Category = category;
			this.animationCurve = curve;
			this.MaximumCumulativeValue = maximumCumulativeValue;
			this.MinimumCumulativeValue = minimumCumulativeValue;
			this.MaximumCumulativeTrendValue = maximumCumulativeTrendValue;
			this.MinimumCumulativeTrendValue = minimumCumulativeTrendValue;
			this.ScoreAxisMaximumValue = scoreAxisMaximumValue;
			this.ScoreAxisMinimumValue = scoreAxisMinimumValue;
			this.MinimumTurnDuration = minimumTurnDuration;
		}

		[XmlIgnore]
		public virtual StaticString Category
		{
			get;
			protected set;
		}

		[XmlAttribute("Category")]
		public string XmlSerializableCategory
		{
			get
			{
				return this.Category;
			}

			set
			{
				this.Category = value;
			}
		}

		/// <summary>
		/// A curve already held in the field, such as one given to the constructor, is returned
		/// directly. Otherwise the curve database is searched by CurveReference and the result is
		/// kept in the field.
		/// </summary>
		[XmlIgnore]
		public AnimationCurve Curve
		{
			get
			{
				if (this.animationCurve != null)
				{
					return this.animationCurve;
				}

				IDatabase<AnimationCurve> animationCurveDatabase = Databases.GetDatabase<AnimationCurve>();
				animationCurveDatabase.TryGetValue(this.CurveReference, out this.animationCurve);

				return this.animationCurve;
			}
		}

		[XmlElement]
		public XmlNamedReference CurveReference
		{
			get;
			set;
		}

		[XmlElement]
		public float MaximumCumulativeTrendValue
		{
			get;
			set;
		}

		[XmlElement]
		public float MaximumCumulativeValue
		{
			get;
			set;
		}

		[XmlElement]
		public float MinimumCumulativeTrendValue
		{
			get;
			set;
		}

		[XmlElement]
		public float MinimumCumulativeValue
		{
			get;
			set;
		}

		[XmlElement]
		public int MinimumTurnDuration
		{
			get;
			set;
		}

		[XmlElement]
		public float ScoreAxisMaximumValue
		{
			get;
			set;
		}

		[XmlElement]
		public float ScoreAxisMinimumValue
		{
			get;
			set;
		}

		[XmlIgnore]
		public virtual StaticString Name
		{
			get;
			protected set;
		}

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}

			set
			{
				this.Name = value;
			}
		}

		/// <summary>
		/// Empty here; derived types may override it.
		/// </summary>
		public virtual void PostDeserialization()
		{
		}
	}
}
