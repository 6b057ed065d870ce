/*
 * Tracks one modifier's position along its curve and the unscaled score it has reached. Progress
 * runs from 0 to 1 in steps of 1 / MinimumTurnDuration, where the definition's turn count is
 * multiplied by the turn duration factor and rounded. A definition with no turn duration starts at
 * 1 and takes its final value at once. The calculator first asks for the theoretical next-step
 * trend, then passes back a ratio that RefreshTrend and EndTurnUpdate apply, so progress may
 * advance less than a full step when the group's trend is capped.
 */
namespace Cyrotor.Unity.Framework
{
	using System;
	using Cyrotor.Serialization;
	using Cyrotor.Unity.Serialization;
	using Cyrotor.Xml.Serialization;
	using UnityEngine;
	using XmlReader = Cyrotor.Xml.XmlReader;
	using XmlWriter = Cyrotor.Xml.XmlWriter;

	public class ScoreCalculatorModifier : ISerializable, IXmlSerializable
	{
		/// <summary>
		/// Unscaled score along the curve. Multiplier is applied only in Value, not here, and not
		/// to Trend or to progress.
		/// </summary>
		private float internalValue;
		private AnimationCurve curve;

		public ScoreCalculatorModifier(ScoreCalculatorModifierDefinition definition, int id, float turnDurationFactor, float multiplier, string curveReferenceOverride)
		{
			if (multiplier < 0f)
			{
				throw new ArgumentOutOfRangeException("multiplier");
			}

			this.Definition = definition;
			this.TurnDurationFactor = turnDurationFactor;
			this.Id = id;
			this.Multiplier = multiplier;
			// Definition and TurnDurationFactor must be set first. For example, 10 turns at a
			// factor of 1.5 round to 15, so progress starts at 0, while a 0-turn definition starts
			// finished.
			this.CurveProgressionPercent = this.MinimumTurnDuration > 0 ? 0f : 1f;

			// An override name found in the curve database replaces the definition's curve; an
			// unknown name keeps it.
			this.curve = this.Definition.Curve;
			if (!string.IsNullOrEmpty(curveReferenceOverride))
			{
				IDatabase<AnimationCurve> animationCurveDatabase = Databases.GetDatabase<AnimationCurve>();
				AnimationCurve animationCurveOverride;
				if (animationCurveDatabase.TryGetValue(curveReferenceOverride, out animationCurveOverride))
				{
					this.curve = animationCurveOverride;
				}
			}

			// The starting value is the curve at 0, or at 1 when already finished, passed with the
			// score-axis bounds; with no curve it is 0.
			this.internalValue = this.curve != null ? this.curve.EvaluateAndUnnormalize(this.IsProgressionFinished ? 1f : 0f, this.Definition.ScoreAxisMinimumValue, this.Definition.ScoreAxisMaximumValue) : 0f;
			this.Trend = 0f;
		}

		public float CurveProgressionPercent
		{
			get;
			protected set;
		}

		public float Debug_InternalValue { get { return this.internalValue; } }

		public ScoreCalculatorModifierDefinition Definition
		{
			get;
			private set;
		}

		public int Id
		{
			get;
			protected set;
		}

		/// <summary>
		/// The calculator drops finished modifiers at turn end; a finished curve whose value is
		/// still 0.1 or more in size stays.
		/// </summary>
		public bool IsFinished
		{
			get
			{
				return this.IsProgressionFinished && !this.IsTheValueSignificant;
			}
		}

		public bool IsProgressionFinished
		{
			get
			{
				return this.CurveProgressionPercent >= 1f;
			}
		}

		public bool IsTheValueSignificant
		{
			get
			{
				return Mathf.Abs(this.Value) >= 0.1f;
			}
		}

		/// <summary>
		/// Gets or sets the multiplier.
		/// </summary>
		/// <value>
		/// The multiplier.
		/// </value>
		public float Multiplier
		{
			get;
			set;
		}

		public float Trend
		{
			get;
			protected set;
		}

		public float TurnDurationFactor
		{
			get;
			private set;
		}

		public float Value
		{
			get
			{
				return this.internalValue * this.Multiplier;
			}
		}

		/// <summary>
		/// The definition's turn count scaled by the factor and rounded to whole turns.
		/// </summary>
		protected int MinimumTurnDuration
		{
			get
			{
				return Mathf.RoundToInt(this.Definition.MinimumTurnDuration * this.TurnDurationFactor);
			}
		}

		protected float MinimumCumulativeTrendValue
		{
			get
			{
				return this.Definition.MinimumCumulativeTrendValue / this.TurnDurationFactor;
			}
		}

		protected float MaximumCumulativeTrendValue
		{
			get
			{
				return this.Definition.MaximumCumulativeTrendValue / this.TurnDurationFactor;
			}
		}

		/// <summary>
		/// The change the curve would make over one full step: the curve value at the current
		/// progress plus 1 / MinimumTurnDuration, minus internalValue. It is 0 once progress
		/// reaches 1; with no curve it logs and measures from the axis minimum.
		/// </summary>
		public float ComputeTheoricalTrend()
		{
			if (this.IsProgressionFinished)
			{
				return 0f;
			}

			float turnFactor = (this.MinimumTurnDuration > 0) ? 1f / this.MinimumTurnDuration : 0f;
			float nexStateValue = this.Definition.ScoreAxisMinimumValue;
			if (this.curve != null)
			{
				nexStateValue = this.curve.EvaluateAndUnnormalize(this.CurveProgressionPercent + turnFactor, this.Definition.ScoreAxisMinimumValue, this.Definition.ScoreAxisMaximumValue);
			}
			else
			{
				Diagnostics.LogError("The diplomatic relation modifier {0} has no curve.", this.Definition.Name);
			}

			return nexStateValue - this.internalValue;
		}

		public void EndTurnUpdate(float trendRatio)
		{
			this.RefreshTrend(trendRatio);

			// At the end of the curve, the value snaps to the curve's end point.
			if (this.IsProgressionFinished)
			{
				this.internalValue = this.curve != null ? this.curve.EvaluateAndUnnormalize(1f, this.Definition.ScoreAxisMinimumValue, this.Definition.ScoreAxisMaximumValue) : this.internalValue;
			}
			else
			{
				float turnFactor = (this.MinimumTurnDuration > 0) ? 1f / this.MinimumTurnDuration : 0f;
				float progression = 0f;

				// When the trend was scaled down, progress moves only to the curve point that
				// FindNearestXValue returns for the value reached. That value is given as a
				// fraction of the score axis and searched between the current progress and one
				// full step; for example, an axis of 0 to 5 with a value of 2 plus a trend of 0.5
				// gives 2.5 / 5 = 0.5.
				if (trendRatio < 1f)
				{
					float targetValue = this.internalValue + this.Trend;
					float targetValuePercent = (targetValue - this.Definition.ScoreAxisMinimumValue) / (this.Definition.ScoreAxisMaximumValue - this.Definition.ScoreAxisMinimumValue);
					progression = this.curve != null ? this.curve.FindNearestXValue(targetValuePercent, this.CurveProgressionPercent, (this.CurveProgressionPercent + turnFactor), 0.002f) - this.CurveProgressionPercent : turnFactor;
				}
				else
				{
					progression = turnFactor;
				}

				// Progress never moves back or by more than one step, while the value still moves
				// by the full applied trend.
				this.CurveProgressionPercent += Mathf.Clamp(progression, 0, turnFactor);

				this.internalValue += this.Trend;
			}
		}

		/// <summary>
		/// A finished curve has no trend; otherwise the theoretical trend is scaled by the group's
		/// ratio.
		/// </summary>
		public void RefreshTrend(float trendRatio)
		{
			if (this.IsProgressionFinished)
			{
				this.Trend = 0f;
			}
			else
			{
				float theoricalTrend = this.ComputeTheoricalTrend();
				this.Trend = theoricalTrend * trendRatio;
			}
		}
		/// <summary>
		/// Each call's result is assigned back, serving both saving and loading; the definition and
		/// curve follow as elements.
		/// </summary>
		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			this.Id = serializer.SerializeAttribute("ID", this.Id);
			this.internalValue = serializer.SerializeAttribute("InternalValue", this.internalValue);
			this.Trend = serializer.SerializeAttribute("Trend", this.Trend);
			this.Multiplier = serializer.SerializeAttribute("Multiplier", this.Multiplier);
			this.TurnDurationFactor = serializer.SerializeAttribute("TurnDurationFactor", this.TurnDurationFactor);
			this.CurveProgressionPercent = serializer.SerializeAttribute("CurveProgressionPercent", this.CurveProgressionPercent);
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			this.Definition = serializer.SerializeElement<ScoreCalculatorModifierDefinition>("Definition", this.Definition);

			// The curve goes through a database-backed element serializer.
			DatabaseElementSerializer<AnimationCurve> animationCurveDatabase = new DatabaseElementSerializer<AnimationCurve>(this.curve, Databases.GetDatabase<AnimationCurve>());
			this.curve = (AnimationCurve)serializer.SerializeElement("Curve", animationCurveDatabase);
		}

		public void ReadXml(XmlReader reader)
		{
			// Version 1 has no TurnDurationFactor and falls back to 1, and only version 3 and
			// later carry a curve reference. Elements must be read in the order WriteXml writes
			// them.
			int version = reader.ReadVersionAttribute();
			this.Id = reader.GetAttribute<int>("ID");

			reader.ReadStartElement();
			if (version >= 2)
			{
				this.TurnDurationFactor = reader.ReadElementString<float>("TurnDurationFactor");
			}
			else
			{
				this.TurnDurationFactor = 1f;
			}

			this.Multiplier = reader.ReadElementString<float>("Multiplier");
			this.CurveProgressionPercent = reader.ReadElementString<float>("CurveProgressionPercent");
			this.Trend = reader.ReadElementString<float>("Trend");
			this.internalValue = reader.ReadElementString<float>("Value");
			string definitionReference = reader.ReadElementString<string>("DefinitionReference");

			IDatabase<ScoreCalculatorModifierDefinition> database = Databases.GetDatabase<ScoreCalculatorModifierDefinition>();
			ScoreCalculatorModifierDefinition definition;
			// A definition missing from the database is logged, and Definition stays null.
			if (!database.TryGetValue(definitionReference, out definition))
			{
				Diagnostics.LogError("Can't retrieve DiplomaticRelationScoreModifierDefinition {0} from database.", definitionReference);
			}

			this.Definition = definition;
			if (version >= 3)
			{
				string curveReference = reader.ReadElementString<string>("CurveReference");
				IDatabase<AnimationCurve> animationCurveDatabase = Databases.GetDatabase<AnimationCurve>();

				AnimationCurve curve;
				if (animationCurveDatabase.TryGetValue(curveReference, out curve))
				{
					this.curve = curve;
				}
			}

			// If no curve was found by reference, the definition's curve is used.
			if (this.curve == null)
			{
				this.curve = this.Definition != null ? this.Definition.Curve : null;
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			// Writes version 3; a missing curve is written as an empty name.
			int version = writer.WriteVersionAttribute(3);
			writer.WriteAttributeString("ID", this.Id);

			if (version >= 2)
			{
				writer.WriteElementString("TurnDurationFactor", this.TurnDurationFactor);
			}

			writer.WriteElementString("Multiplier", this.Multiplier);
			writer.WriteElementString("CurveProgressionPercent", this.CurveProgressionPercent);
			writer.WriteElementString("Trend", this.Trend);
			writer.WriteElementString("Value", this.internalValue);
			writer.WriteElementString("DefinitionReference", (String)this.Definition.Name);

			if (version >= 3)
			{
				writer.WriteElementString("CurveReference", this.curve != null ? this.curve.Name.ToString() : string.Empty);
			}
		}
	}
}
