namespace Cyrotor.Unity.AI.Decision
{
	using System;
	using System.Collections.Generic;
	using Cyrotor.Unity.AI.Decision.Diagnostics;
	using Extensions;

	/// <summary>
	/// Generic Decision Maker that takes array of <see cref="IAIElement"/> to evaluate and finally picks up.
	/// the best one according to the <see cref="SurmiseObject.context"/> given.
	/// </summary>
	/// <typeparam name="TElement">Type of the element relative to this <see cref="DecisionMaker{TElement,TContext}"/>.</typeparam>
	/// <typeparam name="TContext">Type of the context object used by the <see cref="DecisionMaker{TElement,TContext}"/>.</typeparam>
	public class DecisionMaker<TElement, TContext> where TContext : IDecisionMakerContext
	{
		#region Fields

		/// <summary>
		/// Each raw parameter value is registered in the context under this key before outputs and
		/// converters are evaluated, so converters can read it.
		/// </summary>
		private static StaticString inputKeyName = "Input";
		private readonly IAIEvaluationHelper<TElement, TContext> aiEvaluationHelper;
		private Dictionary<TElement, IAIParameter<TContext>[]> aiParametersOverrides;
		private List<StaticString> outputAIParameters = new List<StaticString>();

		#endregion Fields

		#region Constructors

		public DecisionMaker(IAIEvaluationHelper<TElement, TContext> aiEvaluationHelper, TContext context)
		{
			this.aiEvaluationHelper = aiEvaluationHelper;
			this.Context = context;
		}

		#endregion Constructor

		#region Delegates

		public delegate void GetNormalizationRangeDelegate(StaticString aiParameterName, out float minimumValue, out float maximumValue);

		#endregion Delegates

		#region Properties

		/// <summary>
		/// Gets or sets the delegate to invoke at the beginning of the evaluation of an <see cref="IAIElement"/>.
		/// The delegate take the element and the Context object.
		/// </summary>
		public Action<TElement, TContext> BeginElementEvaluationDelegate { get; set; }

		/// <summary>
		/// Gets or sets the surmise object used in evaluation.
		/// </summary>
		public TContext Context { get; set; }

		/// <summary>
		/// Gets an enumeration of the registered output AI Parameter names.
		/// </summary>
		public IEnumerable<StaticString> OutputAIParameters
		{
			get
			{
				return this.outputAIParameters;
			}
		}

		/// <summary>
		/// Gets or sets the delegate to invoke to transform the element score before normalization.
		/// </summary>
		/// <remarks>
		/// Useful to balance the result of several <see cref="DecisionMaker{TElement,TContext}"/> running in parallel.
		/// The delegate take the element score and returns the transformed score.
		/// </remarks>
		public Func<TElement, float, float> ScoreTransferFunctionDelegate { get; set; }

		/// <summary>
		/// Gets or sets the delegate to invoke that take the ai parameter name and returns it's context modifier.
		/// </summary>
		/// <remarks>
		/// Useful to adjust the weight od differents ai parameters<br />
		/// The delegate take the element evaluated and the name of the <see cref="IAIParameter"/> or a target of the <see cref="IAIParameterConverter"/> to avaluate
		/// then returns the floting modifier factor.
		/// </remarks>
		public Func<TElement, StaticString, float> ParameterContextModifierDelegate { get; set; }

		/// <summary>
		/// Gets or set the delegate to normalize a parameter depending on the context.
		/// </summary>
		public GetNormalizationRangeDelegate ParameterContextNormalizationDelegate { get; set; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// Clear the current AIParameter overrides table.
		/// </summary>
		public void ClearAIParametersOverrides()
		{
			if (this.aiParametersOverrides != null)
			{
				this.aiParametersOverrides.Clear();
			}
		}

		/// <summary>
		/// Evaluate the specified decision.
		/// </summary>
		/// <param name="element">The element to evaluate.</param>
		public DecisionResult<TElement> EvaluateDecision(TElement element)
		{
			return this.InternalEvaluateDecision(element);
		}

		/// <summary>
		/// When no diagnostic object is given, a new one is created and handed back through the ref
		/// parameter.
		/// </summary>
		public DecisionResult<TElement> EvaluateDecision(TElement element, ref DecisionMakerEvaluationData<TElement, TContext> evaluationData)
		{
			if (evaluationData == null)
			{
				evaluationData = new DecisionMakerEvaluationData<TElement, TContext>();
			}
			return this.InternalEvaluateDecision(element, evaluationData);
		}

		/// <summary>
		/// Evaluate the best element from the array.
		/// </summary>
		/// <param name="elements">Elements to test.</param>
		/// <param name="result">The list to fill with the results.</param>
		/// <exception cref="System.ArgumentNullException">If one of the parameter is null.</exception>
		public void EvaluateDecisions(IEnumerable<TElement> elements, ref List<DecisionResult<TElement>> result)
		{
			this.InternalEvaluateDecisions(elements, ref result);
		}

		public void EvaluateDecisions(IEnumerable<TElement> elements, ref List<DecisionResult<TElement>> result, out DecisionMakerEvaluationData<TElement, TContext> evaluationData)
		{
			evaluationData = new DecisionMakerEvaluationData<TElement, TContext>();
			this.InternalEvaluateDecisions(elements, ref result, evaluationData);
		}

		/// <summary>
		/// Registers an ai parameter override for the specified element.
		/// </summary>
		/// <param name="element">Element the ai parameter is override on.</param>
		/// <param name="aiParameters">Ai parameter overrides.</param>
		public void RegisterAIParametersOverride(TElement element, IAIParameter<TContext>[] aiParameters)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			if (this.aiParametersOverrides == null)
				this.aiParametersOverrides = new Dictionary<TElement, IAIParameter<TContext>[]>();

			// Registering the same element again replaces its earlier override array.
			if (this.aiParametersOverrides.ContainsKey(element))
			{
				this.aiParametersOverrides[element] = aiParameters;
			}
			else
			{
				this.aiParametersOverrides.Add(element, aiParameters);
			}
		}

		/// <summary>
		/// Register a new output AI parameter to take in account during element score determination.
		/// </summary>
		/// <param name="aiParameterOutputName">Name of the AI Parameter that will be added to the score.</param>
		public void RegisterOutput(StaticString aiParameterOutputName)
		{
			// The thrown exception uses the name argument itself as its parameter name.
			if (StaticString.IsNullOrEmpty(aiParameterOutputName))
				throw new ArgumentNullException((string)aiParameterOutputName);

			// Duplicate names are ignored, so an output is counted once per parameter.
			if (this.outputAIParameters.Contains(aiParameterOutputName))
			{
				return;
			}

			this.outputAIParameters.Add(aiParameterOutputName);
		}

		/// <summary>
		/// Remove the specifed output AI Parameter.
		/// </summary>
		/// <param name="aiParameterOutputName">Name of the output AI Parameter to remove.</param>
		public void UnregisterOutput(StaticString aiParameterOutputName)
		{
			if (StaticString.IsNullOrEmpty(aiParameterOutputName))
				throw new ArgumentNullException((string)aiParameterOutputName);

			this.outputAIParameters.Remove(aiParameterOutputName);
		}

		/// <summary>
		/// Remove all registered output AI Parameters.
		/// </summary>
		public void UnregisterAllOutput()
		{
			this.outputAIParameters.Clear();
		}

		/// <summary>
		/// Evaluate the element prerequisites. 
		/// </summary>
		/// <param name="element">Element being checked.</param>
		/// <param name="evaluationData">[optional] Object to fill with the test results.</param>
		/// <returns>An array of failure tags that are identical to the items returned by <see cref="IAIPrerequisite.Flags"/>, or <c>null</c> if there is no failure flags to return.</returns>
		private StaticString[] CheckAIElementPrerequisites(TElement element, DecisionMakerEvaluationData<TElement, TContext> evaluationData = null)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			IEnumerable<IAIPrerequisite<TContext>> aiPrerequisites = this.aiEvaluationHelper.GetAIPrerequisites(element);
			if (aiPrerequisites == null)
			{
				return null;
			}

			// The list is created lazily, so an element that passes every prerequisite allocates
			// nothing and returns null.
			List<StaticString> failureFlags = null;
			foreach (IAIPrerequisite<TContext> aiPrerequisite in aiPrerequisites)
			{
				// Every prerequisite is checked even after one fails, so the flags and diagnostics
				// cover all failures.
				bool check = aiPrerequisite.Check(this.Context);

				if (evaluationData != null)
				{
					evaluationData.AddPrerequisiteEvaluation(element, aiPrerequisite, check);
				}

				if (check)
				{
					continue;
				}

				if (failureFlags == null)
				{
					failureFlags = new List<StaticString>();
				}
				if (aiPrerequisite.Flags != null)
				{
					for (int j = 0; j < aiPrerequisite.Flags.Length; j++)
					{
						failureFlags.AddOnce(aiPrerequisite.Flags[j]);
					}
				}
				else
				{
					// A failing prerequisite without flags is reported as "Default", so any
					// failure still gives a non-null result.
					failureFlags.AddOnce("Default");
				}
			}

			// A null result means all prerequisites passed; callers treat a non-null result as
			// failed.
			return failureFlags != null && failureFlags.Count > 0 ? failureFlags.ToArray() : null;
		}

		/// <summary>
		/// Evaluate the score of the the specified element.
		/// </summary>
		/// <param name="element">Element to evaluate.</param>
		/// <returns>The score of the element.</returns>
		/// <seealso cref="IAIParameterConverter"/>
		/// <seealso cref="IAIParameter"/>
		/// <seealso cref="SurmiseObject"/>
		private float ComputeAIElementScore(TElement element, DecisionMakerEvaluationData<TElement, TContext> evaluationData = null)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			float elementScore = 0f;
			// Each parameter adds its own output term plus one term for each converter whose
			// target is a registered output.
			foreach (IAIParameter<TContext> aiParameter in this.GetAIParameters(element))
			{
				if (aiParameter == null)
				{
					Cyrotor.Diagnostics.LogError(string.Format("AIParameter of element {0} is null", element.ToString()));
					continue;
				}

				float aiParameterScore = 0f;

				// Register raw input
				float rawValue = aiParameter.GetValue(this.Context);
				// Registered before the converters run, under the key that they read.
				Context.Register(inputKeyName, rawValue);

				if (evaluationData != null)
				{
					evaluationData.BeginAIParameterEvaluation(element, aiParameter, rawValue);
				}

				// Compute output score
				if (this.outputAIParameters.Contains(aiParameter.Name))
				{
					float modifierValue = this.ParameterContextModifierDelegate != null ? this.ParameterContextModifierDelegate(element, aiParameter.Name) : 1f;

					// A modifier of about zero skips both normalization and scoring; diagnostics
					// then record NaN for the normalized value and 0 for the final value.
					if (Math.Abs(modifierValue) > float.Epsilon)
					{
						float normalizedValue = this.NormalizeValue(aiParameter.Name, rawValue);
						float finalValue = normalizedValue * modifierValue;
						aiParameterScore += finalValue;

						if (evaluationData != null)
						{
							evaluationData.RegisterOutputScore(element, aiParameter, rawValue, modifierValue, normalizedValue, finalValue);
						}
					}
					else if (evaluationData != null)
					{
						evaluationData.RegisterOutputScore(element, aiParameter, rawValue, modifierValue, float.NaN, 0f);
					}
				}

				// Check evaluation convertions
				IEnumerable<IAIParameterConverter<TContext>> aiParameterConverters = this.aiEvaluationHelper.GetAIParameterConverters(aiParameter.Name);
				if (aiParameterConverters != null)
				{
					foreach (IAIParameterConverter<TContext> aiParameterConverter in aiParameterConverters)
					{
						// Converters whose target is not a registered output add nothing and are
						// not logged.
						if (!this.outputAIParameters.Contains(aiParameterConverter.OutputAIParameterName))
						{
							continue;
						}

						float modifierValue = this.ParameterContextModifierDelegate != null ? this.ParameterContextModifierDelegate(element, aiParameterConverter.OutputAIParameterName) : 1f;

						if (Math.Abs(modifierValue) > float.Epsilon)
						{
							// The converter is evaluated only when its modifier is non-zero.
							float rawConvertedValue = aiParameterConverter.GetValue(this.Context);
							float normalizedConvertedValue = this.NormalizeValue(aiParameterConverter.OutputAIParameterName, rawConvertedValue);
							float finalConvertedValue = normalizedConvertedValue * modifierValue;
							aiParameterScore += finalConvertedValue;

							if (evaluationData != null)
							{
								evaluationData.RegisterAIParameterConvertion(element, aiParameter, rawValue, aiParameterConverter, modifierValue, rawConvertedValue, normalizedConvertedValue, finalConvertedValue);
							}
						}
						else if (evaluationData != null)
						{
							evaluationData.RegisterAIParameterConvertion(element, aiParameter, rawValue, aiParameterConverter, modifierValue, float.NaN, float.NaN, 0f);
						}
					}
				}

				if (evaluationData != null)
				{
					evaluationData.EndAIParameterEvaluation(element, aiParameter, aiParameterScore);
				}

				elementScore += aiParameterScore;
			}

			if (evaluationData != null)
			{
				evaluationData.RegisterElementScoreBeforeTransfer(element, elementScore);
			}

			// The transfer function runs after the pre-transfer score is recorded, so diagnostics
			// show both.
			if (this.ScoreTransferFunctionDelegate != null)
			{
				elementScore = this.ScoreTransferFunctionDelegate(element, elementScore);
			}

			return elementScore;
		}

		private IEnumerable<IAIParameter<TContext>> GetAIParameters(TElement element)
		{
			// A non-null override replaces the helper's parameters completely, even if it is
			// empty; a null override falls back to the helper.
			if (this.aiParametersOverrides != null && this.aiParametersOverrides.ContainsKey(element) && this.aiParametersOverrides[element] != null)
			{
				for (int i = 0; i < this.aiParametersOverrides[element].Length; i++)
				{
					yield return this.aiParametersOverrides[element][i];
				}

				yield break;
			}

			foreach (IAIParameter<TContext> aiParameter in this.aiEvaluationHelper.GetAIParameters(element))
			{
				yield return aiParameter;
			}
		}

		private DecisionResult<TElement> InternalEvaluateDecision(TElement element, DecisionMakerEvaluationData<TElement, TContext> evaluationData = null)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			// Diagnostics
			if (evaluationData != null)
				evaluationData.BeginEvaluation(element, this);

			// Diagnostics
			if (evaluationData != null)
				evaluationData.BeginElementEvaluation(element);

			// Before-Evaluation
			if (this.BeginElementEvaluationDelegate != null)
			{
				this.BeginElementEvaluationDelegate(element, this.Context);
			}

			// Check element prerequisites
			StaticString[] failureFlags = this.CheckAIElementPrerequisites(element, evaluationData);

			// Compute element score
			float score = float.MinValue;
			if (failureFlags == null)
			{
				score = this.ComputeAIElementScore(element, evaluationData);
			}

			// Diagnostics
			if (evaluationData != null)
				evaluationData.EndElementEvaluation(element, score);

			if (evaluationData != null)
				evaluationData.EndEvaluation();

			return new DecisionResult<TElement>(element, failureFlags, score);
		}

		private void InternalEvaluateDecisions(IEnumerable<TElement> elements, ref List<DecisionResult<TElement>> result, DecisionMakerEvaluationData<TElement, TContext> evaluationData = null)
		{
			if (elements == null)
			{
				throw new ArgumentNullException("elements");
			}

			if (result == null)
			{
				Cyrotor.Diagnostics.LogWarning("Not result list passed in parameter, a new one will be instantiated.");
				result = new List<DecisionResult<TElement>>();
			}

			// Diagnostics
			if (evaluationData != null)
			{
				evaluationData.BeginEvaluation(elements, this);
			}

			foreach (TElement element in elements)
			{
				// Diagnostics
				if (evaluationData != null)
				{
					evaluationData.BeginElementEvaluation(element);
				}

				// Before-Evaluation
				if (this.BeginElementEvaluationDelegate != null)
				{
					this.BeginElementEvaluationDelegate(element, this.Context);
				}

				// Check element prerequisites
				StaticString[] failureFlags = this.CheckAIElementPrerequisites(element, evaluationData);

				// Compute element score
				float score = float.MinValue;
				if (failureFlags == null)
				{
					score = this.ComputeAIElementScore(element, evaluationData);
				}

				// Diagnostics
				if (evaluationData != null)
				{
					evaluationData.EndElementEvaluation(element, score);
				}

				result.Add(new DecisionResult<TElement>(element, failureFlags, score));
			}

			// Sort results
			result.Sort((left, right) =>
			{
				// Descending order, highest score first. Results already in the list are sorted
				// together with the new ones.
				int invertion = -1; // make it descending order
				return (invertion * left.Score.CompareTo(right.Score));
			});

			if (evaluationData != null)
			{
				evaluationData.EndEvaluation();
			}
		}

		/// <summary>
		/// Normalizes the value depending on the <see cref="ParameterContextNormalizationDelegate"/> and the current <see cref="Context" />.
		/// </summary>
		/// <param name="aiParameterName"><see cref="StaticString" /> used to identify the ai parameter to normalize.</param>
		/// <param name="unnormalizedValue">Value to normalize.</param>
		/// <returns>The normalized float beetwen [0;1].</returns>
		private float NormalizeValue(StaticString aiParameterName, float unnormalizedValue)
		{
			// Without a delegate the raw value passes through unnormalized and is not clamped.
			if (this.ParameterContextNormalizationDelegate == null)
			{
				return unnormalizedValue;
			}

			float min, max;
			this.ParameterContextNormalizationDelegate(aiParameterName, out min, out max);
			float range = max - min;

			// A zero or negative range (max not above min) logs an error and scores 0 rather than
			// dividing by zero.
			if (range <= float.Epsilon)
			{
				Cyrotor.Diagnostics.LogError("The normalization range must be greater than 0.");
				return 0f;
			}

			// For example, with min 10, max 30 and a raw value of 25, (25 - 10) / 20 = 0.75. A raw
			// value of 40 would clamp to 1.
			return UnityEngine.Mathf.Clamp01((unnormalizedValue - min) / range);
		}

		#endregion Methods
	}

	/// <summary>
	/// Represent a result of a decision process.
	/// </summary>
	/// <typeparam name="TElement">Type of the element evaluated.</typeparam>
	public struct DecisionResult<TElement>
	{
		/// <summary>
		/// Evaluated element.
		/// </summary>
		public readonly TElement Element;

		/// <summary>
		/// Failure flags if the element failed its prerequisites, or null if the element checked all prerequisites.
		/// </summary>
		public readonly StaticString[] FailureFlags;

		/// <summary>
		/// The element score if any
		/// </summary>
		public readonly float Score;

		/// <constructor-summary>
		/// Initializes a new instance of the <see cref="DecisionResult"/> struct.
		/// </constructor-summary>
		/// <param name="element">Evaluated element.</param>
		/// <param name="failureFlags">Failure flags, or null.</param>
		/// <param name="score">The element score.</param>
		public DecisionResult(TElement element, StaticString[] failureFlags, float score)
		{
			this.Element = element;
			this.FailureFlags = failureFlags;
			this.Score = score;
		}

		public override string ToString()
		{
			string scoreString;
			// Failures are listed only when Score is NaN, but failed elements get float.MinValue,
			// so they print as a score here.
			if (float.IsNaN(this.Score) && this.FailureFlags != null)
			{
				scoreString = "Failures: ";
				for (int i = 0; i < this.FailureFlags.Length; i++)
				{
					scoreString += this.FailureFlags[i];
					if (i < this.FailureFlags.Length - 1)
					{
						scoreString += ", ";
					}
				}
			}
			else
			{
				scoreString = string.Format("Score: {0}", this.Score);
			}
			return string.Format("AI.Decision Element: {0} - {1}", this.Element.ToString(), scoreString);
		}
	}
}
