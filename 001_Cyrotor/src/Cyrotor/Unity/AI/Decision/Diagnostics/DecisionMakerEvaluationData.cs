/*
 * Collects diagnostics for one run of a decision maker: the output parameters that were scored
 * with their normalization ranges, plus a per-element record of prerequisites, parameter scores
 * and conversions. The decision maker first calls BeginEvaluation. For each element it then calls
 * BeginElementEvaluation, the prerequisite, parameter and score calls, and EndElementEvaluation.
 * It finishes with EndEvaluation, which stamps the end time and sorts everything by score, highest
 * first. Every element-level call forwards to the matching DecisionMakerElementEvaluationData,
 * trying the most recently added one first. ElementEvaluationData stays null until a
 * BeginEvaluation overload runs, so no other call may come before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.AI.Decision.Diagnostics
{
    public class DecisionMakerEvaluationData<TElement, TContext> where TContext : IDecisionMakerContext
    {
        #region Variables
        /// <summary>
        /// Filled by BeginEvaluation with one entry per registered output name. Entries are only
        /// appended here, so each BeginEvaluation on the same instance adds another set.
        /// </summary>
        public List<OutputInformations> OutputAIParameters = new List<OutputInformations>();
        /// <summary>
        /// Null until BeginEvaluation runs. The multi-element overload replaces the list each time,
        /// while the single-element overload creates it only when it is missing.
        /// </summary>
        public List<DecisionMakerElementEvaluationData<TElement, TContext>> ElementEvaluationData;
        /// <summary>
        /// Zero-based turn that ToString shows plus one. The default of -1 means no turn is shown.
        /// </summary>
        public int Turn = -1;
        public string Title = string.Empty;
        public DateTime EndTime;
        public DateTime StartTime;
        #endregion

        #region Properties
        /// <summary>
        /// Meaningful only after EndEvaluation. Before that, EndTime is the default DateTime, so
        /// the result is negative.
        /// </summary>
        public TimeSpan EvaluationDuration
        {
            get { return this.EndTime - this.StartTime; }
        }
        #endregion

        public void AddPrerequisiteEvaluation(TElement element, IAIPrerequisite<TContext> aiPrerequisite, bool checkResult)
        {
            // Tries the most recent element record first, because the decision maker records each
            // element fully before starting the next. This throws when no element has been begun,
            // since index -1 is out of range.
            DecisionMakerElementEvaluationData<TElement, TContext> elementEvaluationData = this.ElementEvaluationData[this.ElementEvaluationData.Count - 1];
            if (elementEvaluationData == null || (elementEvaluationData != null && elementEvaluationData.Element.Equals(element) == false))
            {
                // Otherwise searches by Equals, so recorded elements must be non-null. Find
                // returns null when no record matches.
                elementEvaluationData = this.ElementEvaluationData.Find((DecisionMakerElementEvaluationData<TElement, TContext> match) => match.Element.Equals(element));
            }

            elementEvaluationData.AddPrerequisiteEvaluation(aiPrerequisite, checkResult);
        }

        public void BeginAIParameterEvaluation(TElement element, IAIParameter<TContext> aiParameter, float rawValue)
        {
            DecisionMakerElementEvaluationData<TElement, TContext> elementEvaluationData = this.ElementEvaluationData[this.ElementEvaluationData.Count - 1];
            if (elementEvaluationData == null || (elementEvaluationData != null && elementEvaluationData.Element.Equals(element) == false))
            {
                elementEvaluationData = this.ElementEvaluationData.Find((DecisionMakerElementEvaluationData<TElement, TContext> match) => match.Element.Equals(element));
            }

            elementEvaluationData.BeginAIParameterEvaluation(aiParameter, rawValue);
        }

        /// <summary>
        /// Must run before any other per-element call for that element, since all of those calls
        /// look the element up in this list.
        /// </summary>
        public void BeginElementEvaluation(TElement element)
        {
            this.ElementEvaluationData.Add(new DecisionMakerElementEvaluationData<TElement, TContext>(element));
        }

        public void BeginEvaluation(IEnumerable<TElement> elements, DecisionMaker<TElement, TContext> decisionMaker)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            if (decisionMaker == null)
            {
                throw new ArgumentNullException("decisionMaker");
            }

            // Count() walks the sequence once just to size the list, and the decision maker then
            // walks it again. The elements sequence should therefore yield the same items both
            // times.
            int capacity = elements.Count();
            this.ElementEvaluationData = new List<DecisionMakerElementEvaluationData<TElement, TContext>>(capacity);

            // Snapshots each output name with its normalization range at the start of the run.
            // Without a normalization delegate, the one-argument OutputInformations constructor
            // stores the range as NaN.
            foreach (StaticString outputAIParameterName in decisionMaker.OutputAIParameters)
            {
                if (decisionMaker.ParameterContextNormalizationDelegate == null)
                {
                    this.OutputAIParameters.Add(new OutputInformations(outputAIParameterName));
                }
                else
                {
                    float minimumValue, maximumValue;
                    decisionMaker.ParameterContextNormalizationDelegate(outputAIParameterName, out minimumValue, out maximumValue);
                    this.OutputAIParameters.Add(new OutputInformations(outputAIParameterName, minimumValue, maximumValue));
                }
            }

            this.StartTime = DateTime.Now;
        }

        /// <summary>
        /// Single-element variant used by EvaluateDecision. When the same data object is passed in
        /// again, the existing list, output snapshot and StartTime are kept, so successive single
        /// evaluations accumulate into one record set.
        /// </summary>
        public void BeginEvaluation(TElement elements, DecisionMaker<TElement, TContext> decisionMaker)
        {
            if (this.ElementEvaluationData == null)
            {
                this.ElementEvaluationData = new List<DecisionMakerElementEvaluationData<TElement, TContext>>(1);

                foreach (StaticString outputAIParameterName in decisionMaker.OutputAIParameters)
                {
                    if (decisionMaker.ParameterContextNormalizationDelegate == null)
                    {
                        this.OutputAIParameters.Add(new OutputInformations(outputAIParameterName));
                    }
                    else
                    {
                        float minimumValue, maximumValue;
                        decisionMaker.ParameterContextNormalizationDelegate(outputAIParameterName, out minimumValue, out maximumValue);
                        this.OutputAIParameters.Add(new OutputInformations(outputAIParameterName, minimumValue, maximumValue));
                    }
                }

                this.StartTime = DateTime.Now;
            }
        }

        public void EndAIParameterEvaluation(TElement element, IAIParameter<TContext> aiParameter, float parameterFinalScore)
        {
            DecisionMakerElementEvaluationData<TElement, TContext> elementEvaluationData = this.ElementEvaluationData[this.ElementEvaluationData.Count - 1];
            if (elementEvaluationData == null || (elementEvaluationData != null && elementEvaluationData.Element.Equals(element) == false))
            {
                elementEvaluationData = this.ElementEvaluationData.Find((DecisionMakerElementEvaluationData<TElement, TContext> match) => match.Element.Equals(element));
            }

            elementEvaluationData.EndAIParameterEvaluation(aiParameter, parameterFinalScore);
        }

        /// <summary>
        /// Receives float.MinValue when prerequisites failed, which makes that element sort last in
        /// EndEvaluation.
        /// </summary>
        public void EndElementEvaluation(TElement element, float finalScore)
        {
            DecisionMakerElementEvaluationData<TElement, TContext> elementEvaluationData = this.ElementEvaluationData[this.ElementEvaluationData.Count - 1];
            if (elementEvaluationData == null || (elementEvaluationData != null && elementEvaluationData.Element.Equals(element) == false))
            {
                elementEvaluationData = this.ElementEvaluationData.Find((DecisionMakerElementEvaluationData<TElement, TContext> match) => match.Element.Equals(element));
            }

            elementEvaluationData.FinalScore = finalScore;
        }

        /// <summary>
        /// Runs once per evaluation pass. On the single-element path it runs after every element,
        /// re-sorting the whole accumulated list and moving EndTime forward, so EvaluationDuration
        /// spans from the first element onward.
        /// </summary>
        public void EndEvaluation()
        {
            this.EndTime = DateTime.Now;

            // Within each element, parameters and then their outputs and conversions are ordered
            // by final value, descending. For example, parameter scores 0.2, 0.9 and 0.5 end up as
            // 0.9, 0.5, 0.2.
            for (int index = 0; index < this.ElementEvaluationData.Count; index++)
            {
                this.ElementEvaluationData[index].AIParameterResults.Sort((AIParameterResult<TContext> left, AIParameterResult<TContext> right) =>
                {
                    return -1 * left.FinalScore.CompareTo(right.FinalScore);
                });

                for (int indexAIParam = 0; indexAIParam < this.ElementEvaluationData[index].AIParameterResults.Count; indexAIParam++)
                {
                    this.ElementEvaluationData[index].AIParameterResults[indexAIParam].OutputResults.Sort((AIParameterResult<TContext>.OutputResult left, AIParameterResult<TContext>.OutputResult right) =>
                    {
                        // Skipped outputs carry a FinalValue of 0, so they land between the
                        // positive and negative contributions.
                        return -1 * left.FinalValue.CompareTo(right.FinalValue);
                    });

                    this.ElementEvaluationData[index].AIParameterResults[indexAIParam].ConversionResults.Sort((AIParameterResult<TContext>.ConversionResult<TContext> left, AIParameterResult<TContext>.ConversionResult<TContext> right) =>
                    {
                        // A skipped conversion also has FinalConvertedValue 0, while its NaN raw
                        // and normalized values play no part in the ordering.
                        return -1 * left.FinalConvertedValue.CompareTo(right.FinalConvertedValue);
                    });
                }
            }

            // Element records are sorted last, so after EndEvaluation their order no longer
            // matches evaluation order. Later element calls still work, because new records are
            // appended to the end and looked up there first.
            this.ElementEvaluationData.Sort((DecisionMakerElementEvaluationData<TElement, TContext> left, DecisionMakerElementEvaluationData<TElement, TContext> right) =>
                {
                    return -1 * left.FinalScore.CompareTo(right.FinalScore);
                });
        }

        /// <summary>
        /// Stores the summed score before ScoreTransferFunctionDelegate is applied.
        /// EndElementEvaluation later stores the transferred score, so comparing the two shows the
        /// effect of the transfer.
        /// </summary>
        public void RegisterElementScoreBeforeTransfer(TElement element, float scoreBeforeTransfer)
        {
            DecisionMakerElementEvaluationData<TElement, TContext> elementEvaluationData = this.ElementEvaluationData[this.ElementEvaluationData.Count - 1];
            if (elementEvaluationData == null || (elementEvaluationData != null && elementEvaluationData.Element.Equals(element) == false))
            {
                elementEvaluationData = this.ElementEvaluationData.Find((DecisionMakerElementEvaluationData<TElement, TContext> match) => match.Element.Equals(element));
            }

            elementEvaluationData.ScoreBeforeTransfer = scoreBeforeTransfer;
        }

        public void RegisterOutputScore(TElement element, IAIParameter<TContext> aiParameter, float rawValue, float modifierValue, float normalizedValue, float finalValue)
        {
            DecisionMakerElementEvaluationData<TElement, TContext> elementEvaluationData = this.ElementEvaluationData[this.ElementEvaluationData.Count - 1];
            if (elementEvaluationData == null || (elementEvaluationData != null && elementEvaluationData.Element.Equals(element) == false))
            {
                elementEvaluationData = this.ElementEvaluationData.Find((DecisionMakerElementEvaluationData<TElement, TContext> match) => match.Element.Equals(element));
            }

            elementEvaluationData.RegisterOutputScore(aiParameter, rawValue, modifierValue, normalizedValue, finalValue);
        }

        /// <summary>
        /// Forwards to the element record, which attaches the conversion to that element's most
        /// recently begun parameter.
        /// </summary>
        public void RegisterAIParameterConvertion(TElement element, IAIParameter<TContext> aiParameter, float aiParameterRawValue, IAIParameterConverter<TContext> aiParameterConverter, float modifierValue, float rawConvertedValue, float normalizedConvertedValue, float finalConvertedValue)
        {
            DecisionMakerElementEvaluationData<TElement, TContext> elementEvaluationData = this.ElementEvaluationData[this.ElementEvaluationData.Count - 1];
            if (elementEvaluationData == null || (elementEvaluationData != null && elementEvaluationData.Element.Equals(element) == false))
            {
                elementEvaluationData = this.ElementEvaluationData.Find((DecisionMakerElementEvaluationData<TElement, TContext> match) => match.Element.Equals(element));
            }

            elementEvaluationData.RegisterConvertion(aiParameter, aiParameterRawValue, aiParameterConverter, modifierValue, rawConvertedValue, normalizedConvertedValue, finalConvertedValue);
        }

        /// <summary>
        /// Builds a label from Title and Turn. For example, Title "T" with Turn 2 gives "T - Turn 3
        /// - " followed by the short start time. A title with no turn uses the short start date
        /// instead.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(this.Title) == false)
            {
                if (this.Turn >= 0)
                {
                    return string.Format("{0} - Turn {1} - {2}", this.Title, this.Turn + 1, this.StartTime.ToShortTimeString());
                }
                else
                {
                    return string.Format("{0} - {1}", this.Title, this.StartTime.ToShortDateString());
                }
            }
            else if (this.Turn >= 0)
            {
                return string.Format("Turn {0} - {1}", this.Turn + 1, this.StartTime.ToShortTimeString());
            }

            return string.Format("{0}", this.StartTime.ToShortTimeString());
        }

        #region Nested classes
        /// <summary>
        /// Output name with the normalization range in force when evaluation began. NaN bounds mean
        /// no normalization delegate was set, so raw values were scored without normalization.
        /// </summary>
        public struct OutputInformations
        {
            #region Variables
            public StaticString AIParameterName;
            public float MinimumValue;
            public float MaximumValue;
            #endregion

            #region Constructor
            public OutputInformations(StaticString aiParameterName)
            {
                this.AIParameterName = aiParameterName;
                this.MinimumValue = float.NaN;
                this.MaximumValue = float.NaN;
            }

            public OutputInformations(StaticString aiParameterName, float minimumValue, float maximumValue)
            {
                this.AIParameterName = aiParameterName;
                this.MinimumValue = minimumValue;
                this.MaximumValue = maximumValue;
            }
            #endregion
        }
        #endregion
    }
}
