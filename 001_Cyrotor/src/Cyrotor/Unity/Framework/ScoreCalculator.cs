/*
 * Keeps a running score built from score modifiers, each of which follows a curve over turns, and
 * caps how fast and how far modifiers that share a name can move that score. The modifiers are
 * held in a list. Per-name totals live in ModifiersData entries keyed by name and are visited in
 * first-seen order through modifierNames. AddModifier, EndTurnUpdate and any removal that drops a
 * modifier end with RefreshScore, which rebuilds every per-name total and the overall Value and
 * Trend from the modifiers. Only the modifiers, the next id and the turn duration factor are
 * saved, so loading rebuilds the per-name data, and ReadXml then refreshes the score.
 */
#define ENABLE_DIAGNOSTICS

namespace Cyrotor.Unity.Framework
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Xml;
	using Cyrotor.Serialization;
	using Cyrotor.Test;
	using Cyrotor.Unity.Serialization;
	using Cyrotor.Xml.Serialization;
	using UnityEngine;

	/// <summary>
	/// Handles all the modifiers from a generic relationship score. Aggregates all the modifiers trends
	/// to form the cumultative score between civilization A and the others. Maintains the score between the
	/// minimum and maximum score.
	/// The modifiers can affect the score over time or has an instant effect on the score.
	/// </summary>
	public class ScoreCalculator : IDumpable, ISerializable, IXmlSerializable, IScoreProvider
	{
		/// <summary>
		/// Per-name aggregate shared by every modifier whose definition has that name. RefreshScore
		/// fills the count and the totals. The trend caps are the definition's caps divided by the
		/// turn duration factor in force when the entry was made. Only the first definition seen
		/// for a name supplies the caps and the category.
		/// </summary>
		public class ModifiersData
		{
			public int ModifiersCount;
			public float TotalTrend;
			public float TotalValue;

			private readonly float turnDurationFactor;

			public ModifiersData(ScoreCalculatorModifierDefinition definition, float turnDurationFactor)
			{
				this.turnDurationFactor = turnDurationFactor;
				this.Definition = definition;
			}

			public StaticString Category { get { return this.Definition.Category; } }

			public StaticString Name { get { return this.Definition.Name; } }

			/// <summary>
			/// A larger factor spreads the same cap over more turns: a cap of 2 with a factor of 2
			/// gives a per-turn cap of 1.
			/// </summary>
			public float MaximumCumulativeTrendValue { get { return this.Definition.MaximumCumulativeTrendValue / this.turnDurationFactor; } }

			public float MinimumCumulativeTrendValue { get { return this.Definition.MinimumCumulativeTrendValue / this.turnDurationFactor; } }

			public float MaximumCumulativeValue { get { return this.Definition.MaximumCumulativeValue; } }

			public float MinimumCumulativeValue { get { return this.Definition.MinimumCumulativeValue; } }

			protected ScoreCalculatorModifierDefinition Definition
			{
				get;
				private set;
			}

			/// <summary>
			/// Returns the fraction of each modifier's theoretical trend that may be applied so the
			/// group stays within its trend caps. With a cap of 2 and a summed TotalTrend of 4 it
			/// gives 2 / 4 = 0.5; with a floor of -2 and a total of -4 it gives -2 / -4 = 0.5;
			/// inside the range it gives 1.
			/// </summary>
			public float ComputeTrendRatio(float turnDurationRatio)
			{
				float maximumCumulativeTrendValue = this.MaximumCumulativeTrendValue;
				float minimumCumulativeTrendValue = this.MinimumCumulativeTrendValue;
				return Mathf.Abs(this.TotalTrend > maximumCumulativeTrendValue ? maximumCumulativeTrendValue / this.TotalTrend : this.TotalTrend < minimumCumulativeTrendValue ? minimumCumulativeTrendValue / this.TotalTrend : 1f);
			}
		}

		/// <summary>
		/// Next id to hand out; it only grows and is saved along with the modifiers.
		/// </summary>
		private int nextModifierId;

		/// <summary>
		/// Names in first-seen order; RefreshScore and the score queries walk this list rather than
		/// the dictionary. Names are never removed, so a name whose modifiers are all gone keeps an
		/// entry with zero totals.
		/// </summary>
		private List<StaticString> modifierNames = new List<StaticString>();

		private List<ScoreCalculatorModifier> modifiers = new List<ScoreCalculatorModifier>();

		/// <summary>
		/// Per-name aggregates, one entry for each name in modifierNames.
		/// </summary>
		private Dictionary<StaticString, ModifiersData> mofifiersDataByModifiersName = new Dictionary<StaticString, ModifiersData>();

		/// <summary>
		/// Value and Trend start at 0; the bounds only clamp Value, inside RefreshScore.
		/// </summary>
		public ScoreCalculator(float defaultTurnDurationFactor = 1f, float minimumScore = -100f, float maximumScore = 100f)
		{
			this.DefaultTurnDurationFactor = defaultTurnDurationFactor;
			this.MinimumScore = minimumScore;
			this.MaximumScore = maximumScore;
			this.Trend = 0f;
			this.Value = 0f;
		}

		public IEnumerable<ScoreCalculatorModifier> Debug_Mofifiers
		{
			get
			{
				return this.modifiers;
			}
		}

		/// <summary>
		/// Gets the default turn duration factor.
		/// </summary>
		public float DefaultTurnDurationFactor
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the maximum score value.
		/// </summary>
		public float MaximumScore
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the minimum score value.
		/// </summary>
		public float MinimumScore
		{
			get;
			private set;
		}

		/// <summary>
		/// Live view of the per-name aggregates as of the last RefreshScore.
		/// </summary>
		public IEnumerable<ModifiersData> MofifiersDatas
		{
			get { return this.mofifiersDataByModifiersName.Values; }
		}

		/// <summary>
		/// Gets the current trend value.
		/// </summary>
		public float Trend
		{
			get;
			protected set;
		}

		/// <summary>
		/// Gets the current value.
		/// </summary>
		public float Value
		{
			get;
			protected set;
		}

		/// <summary>
		/// Adds a new score modifier.
		/// </summary>
		/// <param name="definition">The definition.</param>
		/// <param name="multiplier">The multiplier.</param>
		/// <returns>The id of the modifier.</returns>
		public int AddModifier(ScoreCalculatorModifierDefinition definition, float multiplier = 1f, string curveReferenceOverride = null)
		{
			// A negative multiplier throws, while a null definition only logs and returns -1,
			// which is never handed out as an id.
			if (multiplier < 0f)
			{
				throw new ArgumentOutOfRangeException("multiplier");
			}

			if (definition == null)
			{
				Diagnostics.LogError("Can't add diplomatic relation score modifier because the definition is null.");
				return -1;
			}

			// The name and its aggregate are registered once; a later definition with an existing
			// name reuses the first entry's caps.
			if (!this.modifierNames.Contains(definition.Name))
			{
				this.modifierNames.Add(definition.Name);
			}

			if (!this.mofifiersDataByModifiersName.ContainsKey(definition.Name))
			{
				this.mofifiersDataByModifiersName.Add(definition.Name, new ModifiersData(definition, this.DefaultTurnDurationFactor));
			}

			// The id comes from nextModifierId, which is bumped only after the modifier is added
			// and the score refreshed.
			ScoreCalculatorModifier modifier = new ScoreCalculatorModifier(definition, this.nextModifierId, this.DefaultTurnDurationFactor, multiplier, curveReferenceOverride);
			this.modifiers.Add(modifier);
			this.RefreshScore();

			this.nextModifierId++;
			return modifier.Id;
		}

		/// <summary>
		/// A null predicate counts every modifier.
		/// </summary>
		public int CountModifiers(Func<ScoreCalculatorModifier, bool> predicate)
		{
			if (predicate == null)
			{
				return this.modifiers.Count;
			}

			return this.modifiers.Count(predicate);
		}

		/// <summary>
		/// Called when the end of a turn is completed, refreshes the score, the trends and removes the modifiers that are no more active.
		/// </summary>
		public void EndTurnUpdate()
		{
			// Only the trend totals are cleared here, so the sums below start from zero for this
			// turn.
			for (int index = 0; index < this.modifierNames.Count; index++)
			{
				StaticString modifierName = this.modifierNames[index];
				ModifiersData modifiersData = this.mofifiersDataByModifiersName[modifierName];
				modifiersData.TotalTrend = 0f;
			}

			// Walks backwards so RemoveAt does not shift modifiers not yet visited. Finished
			// modifiers (curve done and |Value| under 0.1) are dropped; the rest add their
			// unscaled next-step trend to their name's total.
			for (int modifierIndex = this.modifiers.Count - 1; modifierIndex >= 0; modifierIndex--)
			{
				ScoreCalculatorModifier modifier = this.modifiers[modifierIndex];
				if (modifier.IsFinished)
				{
					this.modifiers.RemoveAt(modifierIndex);
				}
				else
				{
					ModifiersData modifiersData = this.mofifiersDataByModifiersName[modifier.Definition.Name];
					modifiersData.TotalTrend += modifier.ComputeTheoricalTrend();
				}
			}

			// Every remaining modifier advances by its trend scaled by its group's ratio. For two
			// modifiers of one name proposing 3 and 1 under a cap of 2, the ratio is 0.5 and they
			// move by 1.5 and 0.5.
			for (int modifierIndex = 0; modifierIndex < this.modifiers.Count; modifierIndex++)
			{
				ScoreCalculatorModifier modifier = this.modifiers[modifierIndex];
				ModifiersData modifiersData = this.mofifiersDataByModifiersName[modifier.Definition.Name];
				float trendRatio = modifiersData.ComputeTrendRatio(modifier.TurnDurationFactor);
				modifier.EndTurnUpdate(trendRatio);
			}

			// Rebuilds the totals and Value from the advanced modifiers, which also sets the trend
			// for the coming turn.
			this.RefreshScore();
		}

		/// <summary>
		/// Gets the modifier with the specified identifier.
		/// </summary>
		/// <param name="modifierId">The modifier identifier.</param>
		/// <returns>The score calculator modifier.</returns>
		public ScoreCalculatorModifier GetModifier(int modifierId)
		{
			// Returns null when no modifier has the id.
			return this.modifiers.Find(delegate(ScoreCalculatorModifier modifier)
			{
				return modifier.Id == modifierId;
			});
		}

		/// <summary>
		/// Gets the score calculator modifier matching the specified predicate.
		/// </summary>
		/// <param name="match">The predicate</param>
		/// <returns>The enumerable collection of typed score calculator modifier.</returns>
		public IEnumerable<ScoreCalculatorModifier> GetModifiers(Predicate<ScoreCalculatorModifier> match = null)
		{
			// Without a predicate the live list itself is returned; with one, FindAll returns a
			// new list.
			if (match == null)
			{
				return this.modifiers;
			}

			return this.modifiers.FindAll(match);
		}

		/// <summary>
		/// Sums the clamped per-name values of every name in the category, as of the last
		/// RefreshScore. An unknown category gives 0, and a null or empty one throws.
		/// </summary>
		public float GetScoreByCategory(StaticString categoryName)
		{
			if (StaticString.IsNullOrEmpty(categoryName))
			{
				throw new ArgumentNullException(categoryName);
			}

			float score = 0f;
			for (int index = 0; index < this.modifierNames.Count; index++)
			{
				StaticString modifierName = this.modifierNames[index];
				ModifiersData modifiersData = this.mofifiersDataByModifiersName[modifierName];
				if (modifiersData.Category != categoryName)
				{
					continue;
				}

				score += modifiersData.TotalValue;
			}

			return score;
		}

		/// <summary>
		/// Returns the clamped total for one name as of the last RefreshScore, or 0 for a name
		/// never added.
		/// </summary>
		public float GetScoreByName(StaticString modifierName)
		{
			if (StaticString.IsNullOrEmpty(modifierName))
			{
				throw new ArgumentNullException(modifierName);
			}

			if (!this.mofifiersDataByModifiersName.ContainsKey(modifierName))
			{
				return 0f;
			}

			return this.mofifiersDataByModifiersName[modifierName].TotalValue;
		}

		/// <summary>
		/// Refreshes the score and the trend.
		/// </summary>
		public void RefreshScore()
		{
			// First pass: with the totals cleared, sum each name's theoretical trends so the group
			// ratio can be computed.
			this.ResetAllModifersData();

			for (int modifierIndex = this.modifiers.Count - 1; modifierIndex >= 0; modifierIndex--)
			{
				ScoreCalculatorModifier modifier = this.modifiers[modifierIndex];
				ModifiersData modifiersData = this.mofifiersDataByModifiersName[modifier.Definition.Name];
				modifiersData.TotalTrend += modifier.ComputeTheoricalTrend();
			}

			// Second pass: set each modifier's Trend to its theoretical trend times its group's
			// ratio, so a group's trends together stay within its caps.
			for (int modifierIndex = 0; modifierIndex < this.modifiers.Count; modifierIndex++)
			{
				ScoreCalculatorModifier modifier = this.modifiers[modifierIndex];
				ModifiersData modifiersData = this.mofifiersDataByModifiersName[modifier.Definition.Name];
				float trendRatio = modifiersData.ComputeTrendRatio(modifier.TurnDurationFactor);
				modifier.RefreshTrend(trendRatio);
			}

			// The totals are cleared again and rebuilt from the scaled trends and the current
			// values, counting the modifiers per name.
			this.ResetAllModifersData();

			for (int modifierIndex = 0; modifierIndex < this.modifiers.Count; modifierIndex++)
			{
				ScoreCalculatorModifier modifier = this.modifiers[modifierIndex];
				ModifiersData modifiersData = this.mofifiersDataByModifiersName[modifier.Definition.Name];
				modifiersData.ModifiersCount++;
				modifiersData.TotalTrend += modifier.Trend;
				modifiersData.TotalValue += modifier.Value;
			}

			// A name with no modifiers is zeroed and skipped. Otherwise its value is clamped to
			// its cumulative bounds before being added to the overall score: with bounds of 0 to
			// 10, three modifiers worth 6 each count as 10. Trends are summed without clamping.
			this.Value = 0f;
			this.Trend = 0f;
			for (int index = 0; index < this.modifierNames.Count; index++)
			{
				StaticString modifierName = this.modifierNames[index];
				ModifiersData modifiersData = this.mofifiersDataByModifiersName[modifierName];
				if (modifiersData.ModifiersCount == 0)
				{
					modifiersData.TotalTrend = 0f;
					modifiersData.TotalValue = 0f;
					continue;
				}

				modifiersData.TotalValue = Mathf.Clamp(modifiersData.TotalValue, modifiersData.MinimumCumulativeValue, modifiersData.MaximumCumulativeValue);
				this.Trend += modifiersData.TotalTrend;
				this.Value += modifiersData.TotalValue;
			}

			// Only Value is held within the score bounds; Trend may point past them.
			this.Value = Mathf.Clamp(this.Value, this.MinimumScore, this.MaximumScore);
		}

		/// <summary>
		/// Removes the score modifier with the specified identifier from this instance.
		/// </summary>
		/// <param name="modifierId">The modifier identifier.</param>
		/// <returns><c>true</c> if the modifier was found and removed, otherwise <c>false</c></returns>
		public bool RemoveModifier(int modifierId)
		{
			// True when at least one modifier had the id.
			return this.RemoveModifiers(delegate(ScoreCalculatorModifier match) { return match.Id == modifierId; }) > 0;
		}

		/// <summary>
		/// Removes all the score calculator modifiers matching the specified predicate.
		/// </summary>
		/// <param name="match">The predicate.</param>
		public int RemoveModifiers(Predicate<ScoreCalculatorModifier> match)
		{
			// The score is recomputed only when something was removed; the names and aggregates of
			// removed modifiers stay.
			int modifiersCount = this.modifiers.RemoveAll(match);
			if (modifiersCount > 0)
			{
				this.RefreshScore();
			}

			return modifiersCount;
		}

		/// <summary>
		/// Zeroes the count, trend and value for every known name.
		/// </summary>
		private void ResetAllModifersData()
		{
			for (int index = 0; index < this.modifierNames.Count; index++)
			{
				StaticString modifierName = this.modifierNames[index];
				ModifiersData modifiersData = this.mofifiersDataByModifiersName[modifierName];
				modifiersData.ModifiersCount = 0;
				modifiersData.TotalTrend = 0f;
				modifiersData.TotalValue = 0f;
			}
		}

		[UnitTestMethod("Framework", Test.TestMethodAttribute.Scope.Global)]
		public static void UnitTest_ScoreCalculator()
		{
			// The definition caps the value to 0 through 10 and the trend to -2 through +2 per
			// turn, spans 10 turns and maps onto a score axis of 0 to 5. Its curve rises from 0 to
			// a peak at mid-progress and falls back to 0.
			ScoreCalculatorModifierDefinition definition = new ScoreCalculatorModifierDefinition(
				"Test",
				"Category1",
				new AnimationCurve("UnitTest", new UnityEngine.AnimationCurve(
					new UnityEngine.Keyframe(0.0f, 0.0f),
					new UnityEngine.Keyframe(0.5f, 1.0f),
					new UnityEngine.Keyframe(1.0f, 0.0f))),
					10f, 0, -2f, 2f, 10, 0, 5f);


			ScoreCalculator calculator = new ScoreCalculator(1.0f, -100f, 100f);
			calculator.AddModifier(definition);
			calculator.RefreshScore();
			Diagnostics.Log("Start - {0} ({1})", calculator.Value.ToString("0.00"), calculator.Trend.ToString("+0.00;-0.00;+0.0"));
			float trend = 0f;
			float value = 0f;
			for (int i = 0; i < 10; i++)
			{
				// Each turn the new value must equal the old value plus the old trend, and after
				// 10 turns the value must be back at 0.
				Assert.AreEqual(value + trend, calculator.Value, float.Epsilon);
				value = calculator.Value;
				trend = calculator.Trend;
				calculator.EndTurnUpdate();
				calculator.RefreshScore();
				Diagnostics.Log("Turn {2} - {0} ({1})", calculator.Value.ToString("0.00"), calculator.Trend.ToString("+0.00;-0.00;+0.0"), i + 1);
			}
			Assert.AreEqual(0f, calculator.Value, float.Epsilon);
		}

		/// <summary>
		/// Each call's result is assigned back, so one method serves both saving and loading.
		/// </summary>
		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			this.nextModifierId = serializer.SerializeAttribute("NextModifierId", this.nextModifierId);
			this.DefaultTurnDurationFactor = serializer.SerializeAttribute("DefaultTurnDurationFactor", this.DefaultTurnDurationFactor);
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			// Only the modifiers are stored. When reading, the names and aggregates are rebuilt
			// from them the same way AddModifier registers them.
			this.modifiers = serializer.SerializeElement("Modifiers", this.modifiers);

			if (serializer.Mode == Serializer.SerializationMode.Reading)
			{
				int modifiersCount = this.modifiers.Count;
				for (int index = 0; index < modifiersCount; index++)
				{
					if (!this.modifierNames.Contains(this.modifiers[index].Definition.Name))
					{
						this.modifierNames.Add(this.modifiers[index].Definition.Name);
					}

					if (!this.mofifiersDataByModifiersName.ContainsKey(this.modifiers[index].Definition.Name))
					{
						this.mofifiersDataByModifiersName.Add(this.modifiers[index].Definition.Name, new ModifiersData(this.modifiers[index].Definition, this.DefaultTurnDurationFactor));
					}
				}
			}
		}

		public virtual void DumpAsText(System.Text.StringBuilder content, string indent = "")
		{
			// "R" gives round-trip float text.
			content.AppendFormat("{0}Value={1} Trend={2}\r\n", indent, this.Value.ToString("R"), this.Trend.ToString("R"));
		}

		public virtual byte[] DumpAsBytes()
		{
			var stream = new MemoryStream();
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
			}

			var result = stream.ToArray();
			stream.Close();
			return result;
		}

		public void ReadXml(Cyrotor.Xml.XmlReader reader)
		{
			// Version 1 data has no DefaultTurnDurationFactor and falls back to 1.
			int version = reader.ReadVersionAttribute();
			reader.ReadStartElement();

			this.nextModifierId = reader.ReadElementString<int>("NextModifierId");
			if (version >= 2)
			{
				this.DefaultTurnDurationFactor = reader.ReadElementString<float>("DefaultTurnDurationFactor");
			}
			else
			{
				this.DefaultTurnDurationFactor = 1.0f;
			}

			// Count is an attribute of RelationScoreModifiers, so it is read before entering that
			// element. Modifiers that are read are appended and registered as in AddModifier.
			int count = reader.GetAttribute<int>("Count");

			reader.ReadStartElement("RelationScoreModifiers");
			for (int i = 0; i < count; i++)
			{
				ScoreCalculatorModifier modifier = reader.ReadElementSerializable<ScoreCalculatorModifier>();

				StaticString modifierName = modifier.Definition.Name;
				this.modifiers.Add(modifier);

				if (!this.modifierNames.Contains(modifierName))
				{
					this.modifierNames.Add(modifierName);
				}

				if (!this.mofifiersDataByModifiersName.ContainsKey(modifierName))
				{
					this.mofifiersDataByModifiersName.Add(modifierName, new ModifiersData(modifier.Definition, this.DefaultTurnDurationFactor));
				}
			}

			reader.ReadEndElement("RelationScoreModifiers");
			// Per-name totals and Value are not stored, so they are recomputed here.
			this.RefreshScore();
		}

		public void WriteXml(Cyrotor.Xml.XmlWriter writer)
		{
			// Elements are written in the order ReadXml expects: the id, the factor, then the
			// counted modifier list.
			int version = writer.WriteVersionAttribute(2);

			writer.WriteElementString("NextModifierId", this.nextModifierId);

			if (version >= 2)
			{
				writer.WriteElementString("DefaultTurnDurationFactor", this.DefaultTurnDurationFactor);
			}

			writer.WriteStartElement("RelationScoreModifiers");
			writer.WriteAttributeString("Count", this.modifiers.Count);
			for (int i = 0; i < this.modifiers.Count; i++)
			{
				IXmlSerializable value = this.modifiers[i];
				writer.WriteElementSerializable(ref value);
			}

			writer.WriteEndElement();
		}
	}
}
