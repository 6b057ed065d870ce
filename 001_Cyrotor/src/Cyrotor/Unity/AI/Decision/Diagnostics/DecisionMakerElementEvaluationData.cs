/*
 * Holds the diagnostic record for one element while a decision maker scores it: one entry per
 * prerequisite check and one per AI parameter. Each parameter entry gathers the output and
 * conversion contributions computed for that parameter. The evaluation-data object creates one
 * DecisionMakerElementEvaluationData per element and forwards calls to it in a fixed order: begin
 * the parameter, register its outputs or conversions, then end the parameter. Each forwarded call
 * targets the most recently begun parameter, so parameters are recorded one at a time.
 */
namespace Cyrotor.Unity.AI.Decision.Diagnostics
{
	using System.Collections.Generic;

	/// <summary>
	/// Record of one AI parameter's evaluation. FinalScore is the sum the decision maker passes in
	/// when the parameter ends, made of every final output value and final converted value added
	/// for it.
	/// </summary>
	public class AIParameterResult<TContext>
	{
		public IAIParameter<TContext> AIParameter;

		public List<ConversionResult<TContext>> ConversionResults = new List<ConversionResult<TContext>>();

		public float FinalScore;

		public List<OutputResult> OutputResults = new List<OutputResult>();

		public float RawValue;

		public AIParameterResult(IAIParameter<TContext> aiParameter)
		{
			this.AIParameter = aiParameter;
		}

		/// <summary>
		/// Called at most once per parameter, and only when the parameter's own name is a
		/// registered output. When the context modifier is about zero, normalizedValue arrives as
		/// NaN and finalValue as 0, which marks a skipped contribution.
		/// </summary>
		public void RegisterOutputScore(float rawValue, float modifierValue, float normalizedValue, float finalValue)
		{
			this.OutputResults.Add(new OutputResult(rawValue, modifierValue, normalizedValue, finalValue));
		}

		/// <summary>
		/// Called once per converter whose output name is registered. A near-zero modifier is
		/// recorded with NaN raw and normalized converted values and a final value of 0.
		/// </summary>
		public void RegisterConvertion(float rawValue, IAIParameterConverter<TContext> aiParameterConverter, float modifierValue, float rawConvertedValue, float normalizedConvertedValue, float finalConvertedValue)
		{
			this.ConversionResults.Add(new ConversionResult<TContext>(rawValue, aiParameterConverter, modifierValue, rawConvertedValue, normalizedConvertedValue, finalConvertedValue));
		}

		public struct ConversionResult<T>
		{
			public float RawValue;

			public IAIParameterConverter<T> AIParameterConverter;

			public float ModifierValue;

			public float RawConvertedValue;

			public float NormalizedConvertedValue;

			public float FinalConvertedValue;

			public ConversionResult(float rawValue, IAIParameterConverter<T> aiParameterConverter, float modifierValue, float rawConvertedValue, float normalizedConvertedValue, float finalConvertedValue)
			{
				this.RawValue = rawValue;
				this.AIParameterConverter = aiParameterConverter;
				this.ModifierValue = modifierValue;
				this.RawConvertedValue = rawConvertedValue;
				this.NormalizedConvertedValue = normalizedConvertedValue;
				this.FinalConvertedValue = finalConvertedValue;
			}
		}

		public struct OutputResult
		{
			public float RawValue;

			public float ModifierValue;

			public float NormalizedValue;

			public float FinalValue;

			public OutputResult(float rawValue, float modifierValue, float normalizedValue, float finalValue)
			{
				this.RawValue = rawValue;
				this.ModifierValue = modifierValue;
				this.NormalizedValue = normalizedValue;
				this.FinalValue = finalValue;
			}
		}
	}

	/// <summary>
	/// Pairs a prerequisite with the result of its Check. Failed checks are the ones that
	/// contribute failure flags to the decision result.
	/// </summary>
	public struct AIPrerequisiteResult<TContext>
	{
		public bool CheckResult;

		public IAIPrerequisite<TContext> AIPrerequisite;

		public AIPrerequisiteResult(IAIPrerequisite<TContext> aiPrerequisite, bool checkResult)
		{
			this.AIPrerequisite = aiPrerequisite;
			this.CheckResult = checkResult;
		}
	}

	public class DecisionMakerElementEvaluationData<TElement, TContext>
	{
		public List<AIParameterResult<TContext>> AIParameterResults = new List<AIParameterResult<TContext>>();

		public TElement Element;

		public float FinalScore;

		public List<AIPrerequisiteResult<TContext>> PrerequisiteResults = new List<AIPrerequisiteResult<TContext>>();

		public float ScoreBeforeTransfer;

		public DecisionMakerElementEvaluationData(TElement element)
		{
			this.Element = element;
		}

		public void AddPrerequisiteEvaluation(IAIPrerequisite<TContext> aiPrerequisite, bool checkResult)
		{
			this.PrerequisiteResults.Add(new AIPrerequisiteResult<TContext>(aiPrerequisite, checkResult));
		}

		/// <summary>
		/// Adds a parameter record whose RawValue is left at 0 and whose output and conversion
		/// lists are empty.
		/// </summary>
		public void AddPrerequisiteEvaluation(IAIParameter<TContext> aiParameter)
		{
			this.AIParameterResults.Add(new AIParameterResult<TContext>(aiParameter));
		}

		public void BeginAIParameterEvaluation(IAIParameter<TContext> aiParameter, float rawValue)
		{
			// Created when the decision maker reads the raw value, before any output or conversion
			// is registered, so later calls can find this record at the end of the list.
			AIParameterResult<TContext> aiParameterResult = new AIParameterResult<TContext>(aiParameter);
			aiParameterResult.RawValue = rawValue;
			this.AIParameterResults.Add(aiParameterResult);
		}

		public void EndAIParameterEvaluation(IAIParameter<TContext> aiParameter, float parameterFinalScore)
		{
			// Tries the last record first, because the decision maker ends each parameter right
			// after registering its contributions. Indexing Count - 1 throws when no parameter has
			// been begun.
			AIParameterResult<TContext> aiParameterResult = this.AIParameterResults[this.AIParameterResults.Count - 1];
			if (aiParameterResult == null || aiParameterResult.AIParameter != aiParameter)
			{
				// Falls back to the first record that holds the same parameter reference. Find
				// returns null when no record does.
				aiParameterResult = this.AIParameterResults.Find(match => match.AIParameter == aiParameter);
			}
			aiParameterResult.FinalScore = parameterFinalScore;
		}

		public void RegisterOutputScore(IAIParameter<TContext> aiParameter, float rawValue, float modifierValue, float normalizedValue, float finalValue)
		{
			// Uses the same lookup as EndAIParameterEvaluation: the last record when it matches,
			// otherwise the first record with the same parameter.
			AIParameterResult<TContext> aiParameterResult = this.AIParameterResults[this.AIParameterResults.Count - 1];
			if (aiParameterResult == null || aiParameterResult.AIParameter != aiParameter)
			{
				aiParameterResult = this.AIParameterResults.Find(match => match.AIParameter == aiParameter);
			}

			aiParameterResult.RegisterOutputScore(rawValue, modifierValue, normalizedValue, finalValue);
		}

		public void RegisterConvertion(IAIParameter<TContext> aiParameter, float aiParameterRawValue, IAIParameterConverter<TContext> aiParameterConverter, float modifierValue, float rawConvertedValue, float normalizedConvertedValue, float finalConvertedValue)
		{
			// Attaches the conversion to the current parameter's record. aiParameterRawValue is
			// the parameter's own raw value, not the converter's.
			AIParameterResult<TContext> aiParameterResult = this.AIParameterResults[this.AIParameterResults.Count - 1];
			if (aiParameterResult == null || aiParameterResult.AIParameter != aiParameter)
			{
				aiParameterResult = this.AIParameterResults.Find(match => match.AIParameter == aiParameter);
			}

			aiParameterResult.RegisterConvertion(aiParameterRawValue, aiParameterConverter, modifierValue, rawConvertedValue, normalizedConvertedValue, finalConvertedValue);
		}
	}
}
