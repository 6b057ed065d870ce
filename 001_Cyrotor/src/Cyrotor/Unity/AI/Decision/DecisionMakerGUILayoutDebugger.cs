/*
 * Draws an immediate-mode GUI view of decision-maker evaluation results. It shows a title, option
 * toggles and an optional legend, then one colored foldout per evaluated element. Expanding a
 * foldout lists that element's prerequisite results and its parameter score contributions, each
 * followed by its output and conversion breakdown. The list overload picks one evaluation set
 * through a combo box and forwards it to the single-set overload. Toggle states, foldout states
 * and the selected index live in fields, so they persist from one GUI call to the next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.AI.Decision.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.UI;
using GUILayout = UnityEngine.GUILayout;

namespace Cyrotor.Unity.AI.Decision
{
    public class DecisionMakerGUILayoutDebugger<TElement, TContext> where TContext : IDecisionMakerContext
    {
        #region Variables
        public GUIStyle TitleStyle;

        /// <summary>
        /// The green channel stays fixed at this value while red and blue scale from 0 for the best
        /// score to this value for the worst. The best element is therefore drawn pure green (0,
        /// 0.9, 0) and the worst a light gray (0.9, 0.9, 0.9).
        /// </summary>
        private const float ElementMaximumGreenIntensity = 0.9f;
        /// <summary>
        /// Eight spaces used both as the indentation prefix for nested lines and as the {0}
        /// argument of the legend format strings.
        /// </summary>
        private const string Tabulation = "        ";
        /// <summary>
        /// Open or closed state of each element's foldout, indexed by the element's position in the
        /// evaluation list; the array is only ever reallocated larger.
        /// </summary>
        private bool[] foldoutStates;
        private bool advancedMode;
        private bool displayNulElements;
        private bool isExpanded;
        private bool isLegendActivated;
        private bool isFancyLayoutMode;
        /// <summary>
        /// A value of -1 means no evaluation set is chosen, so the list overload draws nothing
        /// below the combo box until a valid index is picked.
        /// </summary>
        private int selectedDataIndex = -1;
        private Color prerequisiteFailedColor = new Color(1f, 0.4f, 0.4f);
        private Vector2 comboBoxScrollPosition;
        #endregion

        #region Constructor
        public DecisionMakerGUILayoutDebugger(string name, bool fancyLayout)
        {
            this.Name = name;
            this.isFancyLayoutMode = fancyLayout;
        }
        #endregion

        #region Properties
        public string Name { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Renders one evaluation set, reading and writing the toggle and foldout fields on every
        /// call.
        /// </summary>
        public void OnGUI(DecisionMakerEvaluationData<TElement, TContext> decisionMakerEvaluationData, bool displayTitle = true)
        {
            if (displayTitle)
            {
                if (this.TitleStyle != null)
                {
                    GUILayout.Label(this.Name, this.TitleStyle);
                }
                else
                {
                    // With no TitleStyle, fancy mode wraps the name in rich-text bold tags and
                    // plain mode shows it as is.
                    GUILayout.Label(this.isFancyLayoutMode ? string.Format("<b>{0}</b>", this.Name) : this.Name);
                }
            }

            GUILayout.BeginHorizontal();
            // Each toggle's result is written back to its field, which is how the choice survives
            // to the next frame.
            this.displayNulElements = GUILayout.Toggle(this.displayNulElements, "Display nul elements");
            this.advancedMode = GUILayout.Toggle(this.advancedMode, "Advanced mode");
            this.isLegendActivated = GUILayout.Toggle(this.isLegendActivated, "Legend");
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            if (this.isLegendActivated)
            {
                GUILayout.Label(this.FormatLabelContent("<b>Legend</b>", Tabulation));
                if (this.isFancyLayoutMode)
                {
                    GUILayout.Label(this.FormatLabelContent("{0}<color=orange>AI Parameter Name</color>\n{0}<color=lightblue>AI Prerequisite Tag</color>", Tabulation));
                }

                GUILayout.Label(this.FormatLabelContent("{0}Element: <b>Score</b>\n{0}{0}<b>+Score</b> from <color=orange>AIParameter</color>\n{0}{0}{0}+<size=11><color=silver>Modifier</color></size> * AIParameterNormalizedScore", Tabulation));
            }

            // The data is checked only after the toggles and legend are drawn, so those controls
            // stay visible even when there is no data.
            if (decisionMakerEvaluationData == null)
            {
                return;
            }

            if (this.advancedMode)
            {
                GUILayout.Label(this.FormatLabelContent("Evaluation duration: {0}ms", decisionMakerEvaluationData.EvaluationDuration.TotalMilliseconds));
            }

            if (this.advancedMode)
            {
                if (decisionMakerEvaluationData.OutputAIParameters.Count > 0)
                {
                    var outputParameters = string.Empty;
                    for (int index = 0; index < decisionMakerEvaluationData.OutputAIParameters.Count; index++)
                    {
                        var outputAIParameter = decisionMakerEvaluationData.OutputAIParameters[index];
                        if (index > 0)
                        {
                            outputParameters += ", ";
                        }

                        // A NaN bound means the output has no range, so only the parameter name is
                        // shown.
                        if (float.IsNaN(outputAIParameter.MinimumValue) || float.IsNaN(outputAIParameter.MaximumValue))
                        {
                            outputParameters += string.Format("<color=orange>{0}</color>", outputAIParameter.AIParameterName);
                        }
                        else
                        {
                            outputParameters += string.Format("<color=orange>{0}</color> [{1},{2}]", outputAIParameter.AIParameterName, outputAIParameter.MinimumValue, outputAIParameter.MaximumValue);
                        }
                    }

                    GUILayout.Label(this.FormatLabelContent("Outputs: {0}.", outputParameters));
                }
                else
                {
                    // The previous GUI.color is saved and restored so the red tint affects this
                    // label only.
                    Color color = GUI.color;
                    GUI.color = Color.red;
                    GUILayout.Label("No outputs registered.");
                    GUI.color = color;
                }
            }

            // The array is replaced when it is too small, which resets every foldout to closed; a
            // larger existing array is kept and its extra entries are ignored.
            if (this.foldoutStates == null || this.foldoutStates.Length < decisionMakerEvaluationData.ElementEvaluationData.Count)
            {
                this.foldoutStates = new bool[decisionMakerEvaluationData.ElementEvaluationData.Count];
            }

            // find the max and min scores.
            float maxScore = float.MinValue, minScore = float.MaxValue;
            // Invalid scores are skipped so infinities or NaN cannot distort the range. If the
            // list is empty or every score is invalid, max stays at MinValue and min at MaxValue.
            for (int index = 0; index < decisionMakerEvaluationData.ElementEvaluationData.Count; index++)
            {
                var elementEvaluationData = decisionMakerEvaluationData.ElementEvaluationData[index];
                if (this.IsInvalidScore(elementEvaluationData.FinalScore))
                {
                    continue;
                }

                maxScore = Mathf.Max(maxScore, elementEvaluationData.FinalScore);
                minScore = Mathf.Min(minScore, elementEvaluationData.FinalScore);
            }

            // Scores 2, 5 and 8 give a distance of 6; equal scores, or the untouched sentinels,
            // give 0.
            float scoreDistance = maxScore > minScore ? maxScore - minScore : 0f;

            for (int index = 0; index < decisionMakerEvaluationData.ElementEvaluationData.Count; index++)
            {
                var elementEvaluationData = decisionMakerEvaluationData.ElementEvaluationData[index];
                var foldoutText = this.FormatLabelContent("{0}: <b>{1}</b>", elementEvaluationData.Element.ToString(), elementEvaluationData.FinalScore);
                if (this.advancedMode)
                {
                    foldoutText += this.FormatLabelContent("  (Raw Score: {0})", elementEvaluationData.ScoreBeforeTransfer);
                }

                // Starting at 1 means that when all valid scores are equal (distance 0), every
                // valid element is drawn full green.
                float normalizedScore = 1f;
                if (this.IsInvalidScore(elementEvaluationData.FinalScore))
                {
                    normalizedScore = 0f;
                }
                else if (scoreDistance > float.Epsilon)
                {
                    // With min 2 and distance 6, a score of 5 normalizes to 0.5, which gives red
                    // and blue components of 0.45.
                    normalizedScore = (elementEvaluationData.FinalScore - minScore) / scoreDistance;
                }

                var normalizedComponent = (1f - normalizedScore) * ElementMaximumGreenIntensity;
                Color elementColor = new Color(normalizedComponent, ElementMaximumGreenIntensity, normalizedComponent);
                Color guiColor = GUI.color;
                GUI.color = elementColor;
                // A toggle styled with the element color acts as the foldout header.
                this.foldoutStates[index] = GUILayout.Toggle(this.foldoutStates[index], foldoutText);
                GUI.color = guiColor;

                if (this.foldoutStates[index])
                {
                    this.DiplayElementEvaluationData(Tabulation, elementEvaluationData);
                }
            }
        }

        /// <summary>
        /// Draws the title, lets the user choose one evaluation set from the list, then renders
        /// that set.
        /// </summary>
        public void OnGUI(IList<DecisionMakerEvaluationData<TElement, TContext>> decisionMakerEvaluationData, bool displayTitle = true)
        {
            if (displayTitle)
            {
                if (this.TitleStyle != null)
                {
                    GUILayout.Label(this.Name, this.TitleStyle);
                }
                else
                {
                    GUILayout.Label(this.isFancyLayoutMode ? string.Format("<b>{0}</b>", this.Name) : this.Name);
                }
            }

            if (decisionMakerEvaluationData == null)
            {
                return;
            }

            // The stored index is checked against the list bounds on every call because the list
            // may be shorter than it was when the index was chosen.
            this.selectedDataIndex = Cyrotor.Unity.UI.GUILayout.ComboBox(this.selectedDataIndex, "Choice an evaluation data:", decisionMakerEvaluationData, ref this.isExpanded, ref this.comboBoxScrollPosition, 100, GUILayout.Width(400));
            if (this.selectedDataIndex < 0 || this.selectedDataIndex >= decisionMakerEvaluationData.Count)
            {
                return;
            }

            // Passing false keeps the title from being drawn a second time.
            this.OnGUI(decisionMakerEvaluationData[this.selectedDataIndex], false);
        }

        /// <summary>
        /// Lists prerequisite results first, then each parameter's contribution, with that
        /// parameter's breakdown indented one more Tabulation.
        /// </summary>
        private void DiplayElementEvaluationData(string prefix, DecisionMakerElementEvaluationData<TElement, TContext> elementEvaluationData)
        {
            for (int index = 0; index < elementEvaluationData.PrerequisiteResults.Count; index++)
            {
                var prerequisiteResult = elementEvaluationData.PrerequisiteResults[index];
                // Passed prerequisites are hidden unless advanced mode is on; failed ones are
                // always shown, tinted with prerequisiteFailedColor.
                if (this.advancedMode == false && prerequisiteResult.CheckResult == true)
                {
                    continue;
                }

                Color backupColor = GUI.color;
                if (prerequisiteResult.CheckResult == false)
                {
                    GUI.color = this.prerequisiteFailedColor;
                }

                var labelContent = prefix;
                var aiParameterFlags = StaticString.Join(",", prerequisiteResult.AIPrerequisite.Flags);
                if (prerequisiteResult.CheckResult)
                {
                    labelContent += this.FormatLabelContent("Prerequisite validated: <color=lightblue>{0}</color>", aiParameterFlags);
                }
                else
                {
                    labelContent += this.FormatLabelContent("Prerequisite failed: <color=lightblue>{0}</color>", aiParameterFlags);
                }

                if (this.advancedMode)
                {
                    labelContent += this.FormatLabelContent("  <size=11>({0})</size>", prerequisiteResult.AIPrerequisite.ToString());
                }

                GUILayout.Label(labelContent);

                GUI.color = backupColor;
            }

            for (int index = 0; index < elementEvaluationData.AIParameterResults.Count; index++)
            {
                var aiParameterResult = elementEvaluationData.AIParameterResults[index];
                // Contributions within float.Epsilon of zero are hidden unless displayNulElements
                // is on.
                if (this.displayNulElements == false && Mathf.Abs(aiParameterResult.FinalScore) <= float.Epsilon)
                {
                    continue;
                }

                // Non-negative values get an explicit "+", so zero is shown as "+0"; negative
                // values already carry their own minus sign when formatted.
                var plus = aiParameterResult.FinalScore >= 0f ? "+" : string.Empty;
                var labelContent = this.FormatLabelContent("{0}<b>{1}{2}</b> <size=11>from</size> <color=orange>{3}</color>", prefix, plus, aiParameterResult.FinalScore, aiParameterResult.AIParameter.Name);
                if (this.advancedMode)
                {
                    labelContent += this.FormatLabelContent("  | Raw Score: {0} <size=11>computed from AI Parameter {1}</size>", aiParameterResult.RawValue, aiParameterResult.AIParameter.ToString());
                }
                GUILayout.Label(labelContent);

                // The nested prefix indents the output and conversion lines under their parameter.
                this.DiplayAIParameterResult(prefix + Tabulation, aiParameterResult);
            }
        }

        /// <summary>
        /// Shows how a parameter's score was assembled, as modifier x normalized value for each
        /// output and then for each conversion.
        /// </summary>
        private void DiplayAIParameterResult(string prefix, AIParameterResult<TContext> aiParameterResult)
        {
            for (int index = 0; index < aiParameterResult.OutputResults.Count; index++)
            {
                var aiParameterOutputResult = aiParameterResult.OutputResults[index];

                // The filter tests FinalValue, but the line shows ModifierValue and
                // NormalizedValue.
                if (this.displayNulElements == false && Mathf.Abs(aiParameterOutputResult.FinalValue) <= float.Epsilon)
                {
                    continue;
                }

                // The sign prefix follows the modifier, not the final value.
                var plus = aiParameterOutputResult.ModifierValue >= 0f ? "+" : string.Empty;
                var labelContent = this.FormatLabelContent("{0}{1}<size=11><color=silver>{2}</color></size> x <b>{3}</b>", prefix, plus, aiParameterOutputResult.ModifierValue, aiParameterOutputResult.NormalizedValue);

                GUILayout.Label(labelContent);
            }

            for (int index = 0; index < aiParameterResult.ConversionResults.Count; index++)
            {
                var aiParameterConversionResult = aiParameterResult.ConversionResults[index];

                // Conversions are filtered on the converted final value, using the same near-zero
                // rule.
                if (this.displayNulElements == false && Mathf.Abs(aiParameterConversionResult.FinalConvertedValue) <= float.Epsilon)
                {
                    continue;
                }

                var plus = aiParameterConversionResult.ModifierValue >= 0f ? "+" : string.Empty;
                var labelContent = this.FormatLabelContent("{0}{1}<size=11><color=silver>{2}</color></size> x <b>{3}</b> from <color=orange>{4}</color> conversion", prefix, plus, aiParameterConversionResult.ModifierValue, aiParameterConversionResult.NormalizedConvertedValue, aiParameterConversionResult.AIParameterConverter.OutputAIParameterName);
                if (this.advancedMode)
                {
                    labelContent += this.FormatLabelContent("  |  {0} <color=orange>{1}</color> <size=11>converted in</size> {2} <color=orange>{3}</color> <size=11>by converter {4}</size>", aiParameterConversionResult.RawValue, aiParameterResult.AIParameter.Name, aiParameterConversionResult.RawConvertedValue, aiParameterConversionResult.AIParameterConverter.OutputAIParameterName, aiParameterConversionResult.AIParameterConverter);
                }

                GUILayout.Label(labelContent);
            }
        }

        /// <summary>
        /// Passes the negation of fancy mode and true to the shared UI Format helper together with
        /// the content and arguments; the labels built here all go through it.
        /// </summary>
        private string FormatLabelContent(string content, params object[] parameters)
        {
            return Cyrotor.Unity.UI.GUILayout.Format(this.isFancyLayoutMode == false, true, content, parameters);
        }

        /// <summary>
        /// NaN, both infinities and the float extremes all count as invalid, so a score sitting
        /// exactly at MaxValue or MinValue is also excluded from the range and drawn at normalized
        /// 0.
        /// </summary>
        private bool IsInvalidScore(float score)
        {
            if (float.IsInfinity(score) || float.IsNaN(score) || score >= float.MaxValue || score <= float.MinValue)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
