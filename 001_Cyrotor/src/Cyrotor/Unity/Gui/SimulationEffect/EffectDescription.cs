/*
 * Holds the parts of a modifier effect's text (operator, value, symbol and context clauses such as
 * per, on, from, by, where, condition and duration) and renders them as one localized, colorized
 * line. ToString takes one of three paths: Override text with an optional "on" clause, a Format
 * template with placeholder substitution, or a localized eleven-slot format filled in by
 * BuildToString. Localized words are fetched lazily from AgeLocalizer and cached in static fields
 * shared by all instances. CanBeOptimizedWithAdditionWise, TryInvertValue and SimplifyEffect let
 * callers decide when two descriptions may be merged, flip a sign or drop context clauses.
 */
namespace Cyrotor.Unity.Gui.SimulationEffect
{
    using Cyrotor.Unity.Simulation;
    using System;
    using System.Text;
    using UnityEngine;

    public class EffectDescription
    {
        /// <summary>
        /// One builder shared by every instance; ToString creates it on first use and clears it at
        /// the start of each call.
        /// </summary>
        private static StringBuilder stringBuilder;
        /// <summary>
        /// Localized words cached after first lookup; because each lookup checks IsNullOrEmpty, a
        /// key that localizes to an empty string is looked up again on every call.
        /// </summary>
        private static string localizedOperationFormat = string.Empty;
        private static string localizedForceFormat = string.Empty;
        private static string localizedWhere = string.Empty;
        private static string localizedBy = string.Empty;
        private static string localizedFrom = string.Empty;
        private static string localizedOn = string.Empty;
        private static string localizedPer = string.Empty;
        private static string localizedCondition = string.Empty;
        private static string localizedTurnSingle = string.Empty;

        public EffectDescription()
        {
            // A description left at ValueFloat 0 never passes CanPotentiallyBeOptimizedWith, so it
            // is never merged.
            this.ValueFloat = 0f;
        }

        public EffectDescription(string toStringOverride)
        {
            // A non-empty Override makes ToString use BuildOverride and rules this description out
            // of merging.
            this.Override = toStringOverride;
        }

        public string Condition { get; set; }

        public string By { get; set; }

        public bool ForceOperation { get; set; }

        public string Format { get; set; }

        public string From { get; set; }

        public string Where { get; set; }

        public string Operator { get; set; }

        public Color ValueColor { get; set; }

        public bool ForceValueHidden { get; set; }
        public bool ForceOperatorHidden { get; set; }

        public string IconPrefix { get; set; }

        public Color IconColor { get; set; }

        public string Override { get; set; }

        public string Per { get; set; }

        public string Symbol { get; set; }

        public string On { get; set; }
        public string TurnDuration { get; set; }

        public string Value { get; set; }

        public float ValueFloat { get; set; }

        public string ValueFormat { get; set; }

        public StaticString TargetPropertyName { get; set; }

        /// <summary>
        /// Builds " (" + duration + turn symbol + ")"; for example 3 gives " (3" followed by the
        /// localized turn symbol and ")", while 0 or a negative duration gives an empty string.
        /// Uses its own builder, not the shared static one.
        /// </summary>
        public static string BuildDurationString(int duration)
        {
            StringBuilder durationBuilder = new StringBuilder();

            if (duration > 0)
            {
                durationBuilder.Append(" (");
                durationBuilder.Append(duration.ToString());
                durationBuilder.Append(AgeLocalizer.Instance.LocalizeString("%TurnSymbol"));
                durationBuilder.Append(")");
            }

            return durationBuilder.ToString();
        }

        /// <summary>
        /// Beyond the shared equality checks, both operators must be "+", "-" or empty, so "=" and
        /// any other operator are never combined additively.
        /// </summary>
        public bool CanBeOptimizedWithAdditionWise(EffectDescription other)
        {
            // additions are to be shown additively
            return this.CanPotentiallyBeOptimizedWith(other) &&
                    (this.Operator == "+" || this.Operator == "-" || this.Operator == string.Empty) &&
                   (other.Operator == "+" || other.Operator == "-" || other.Operator == string.Empty);
        }

        /// <summary>
        /// With a "+" or "-" operator the sign lives in Operator, so only that is swapped. With an
        /// empty operator the sign lives in the number: ValueFloat 2 with ValueFormat "0" becomes
        /// -2 and Value "-2". Any other operator, such as "=", is left unchanged.
        /// </summary>
        public void TryInvertValue()
        {
            if (Operator == "+")
            {
                Operator = "-";
            }
            else if (Operator == "-")
            {
                Operator = "+";
            }
            else if (Operator == string.Empty)
            {
                this.ValueFloat *= -1f;
                Value = this.ValueFloat.ToString(this.ValueFormat);
            }
        }

        /// <summary>
        /// Nulls the context clauses so BuildToString leaves their slots empty; Where, the value
        /// and the operator are kept.
        /// </summary>
        public void SimplifyEffect()
        {
            By = null;
            Condition = null;
            From = null;
            On = null;
            Per = null;
            TurnDuration = null;
        }

        public void ReplaceOn(string contextString, string durationString, StringBuilder stringBuilder)
        {
            // If the context already names the On target (On "City", context "City North"), On is
            // blanked so the target is not printed twice. This changes the object itself, not only
            // this output.
            if (!string.IsNullOrEmpty(contextString) && !string.IsNullOrEmpty(On) && contextString.Contains(On))
            {
                On = string.Empty;
            }

            // ToString fills the private static builder, so appending its result to the caller's
            // builder does not clash with it.
            stringBuilder.Append(this.ToString());
            if (!string.IsNullOrEmpty(contextString))
            {
                stringBuilder.Append(" ");
                stringBuilder.Append(AgeLocalizer.Instance.LocalizeString("%On"));
                stringBuilder.Append(" ");
                stringBuilder.Append(contextString);
            }

            stringBuilder.Append(durationString);
        }

        /// <summary>
        /// Picks Override first, then Format, then the localized default layout.
        /// </summary>
        public override string ToString()
        {
            if (stringBuilder == null)
            {
                stringBuilder = new StringBuilder();
            }

            // Resetting Length reuses the shared buffer instead of allocating a new one per call.
            stringBuilder.Length = 0;
            if (!string.IsNullOrEmpty(Override))
            {
                BuildOverride(stringBuilder);
            }
            else if (!string.IsNullOrEmpty(Format))
            {
                // The Format path returns straight away without the builder. A null Value, On or
                // TurnDuration removes its placeholder, because string.Replace treats a null
                // replacement as empty.
                String formated = Format.Replace("$(Input)", Value);
                formated = formated.Replace("$(On)", On);
                formated = formated.Replace("$(Duration)", TurnDuration);
                return formated;
            }
            else
            {
                BuildToString(stringBuilder);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes the override text and, only when On is set, " &lt;localized on&gt; &lt;On&gt;";
        /// no other clause is added.
        /// </summary>
        protected virtual void BuildOverride(StringBuilder stringBuilder)
        {
            stringBuilder.Append(this.Override);
            if(!string.IsNullOrEmpty(this.On))
            {
                if (string.IsNullOrEmpty(localizedOn))
                {
                    localizedOn = AgeLocalizer.Instance.LocalizeString("%On");
                }
                stringBuilder.AppendFormat(" {0} {1}", localizedOn, this.On);
            }
        }

        /// <summary>
        /// Chooses the force layout for "=" and the operation layout for anything else, including a
        /// null or empty operator. Each clause below is built with a leading space, so an absent
        /// clause leaves no gap in the format.
        /// </summary>
        protected virtual void BuildToString(StringBuilder stringBuilder)
        {
            string localizedValue;
            if (this.Operator != "=")
            {
                if (string.IsNullOrEmpty(localizedOperationFormat))
                {
                    localizedOperationFormat = AgeLocalizer.Instance.LocalizeString("%ModifierOperationDescription");
                }
                localizedValue = localizedOperationFormat;
            }
            else
            {
                if (string.IsNullOrEmpty(localizedForceFormat))
                {
                    localizedForceFormat = AgeLocalizer.Instance.LocalizeString("%ModifierForceDescription");
                }
                localizedValue = localizedForceFormat;
            }

            string perString = string.Empty;
            string onString = string.Empty;
            string fromString = string.Empty;
            string byString = string.Empty;
            string whereString = string.Empty;
            string conditionString = string.Empty;
            string durationString = string.Empty;

            string valueString = string.Empty;
            string operatorString = string.Empty;
            string iconPrefixString = string.Empty;
            if (!string.IsNullOrEmpty(this.Per))
            {
                if (string.IsNullOrEmpty(localizedPer))
                {
                    localizedPer = AgeLocalizer.Instance.LocalizeString("%Per");
                }
                perString = string.Format(" {0} {1}", localizedPer, this.Per);
            }

            if (!string.IsNullOrEmpty(this.On))
            {
                if (string.IsNullOrEmpty(localizedOn))
                {
                    localizedOn = AgeLocalizer.Instance.LocalizeString("%On");
                }
                onString = string.Format(" {0} {1}", localizedOn, this.On);
            }

            if (!string.IsNullOrEmpty(this.From))
            {
                if (string.IsNullOrEmpty(localizedFrom))
                {
                    localizedFrom = AgeLocalizer.Instance.LocalizeString("%From");
                }
                fromString = string.Format(" {0} {1}", localizedFrom, this.From);
            }

            if (!string.IsNullOrEmpty(this.By))
            {
                if (string.IsNullOrEmpty(localizedBy))
                {
                    localizedBy = AgeLocalizer.Instance.LocalizeString("%By");
                }
                byString = string.Format(" {0} {1}", localizedBy, this.By);
            }

            if (!string.IsNullOrEmpty(this.Where))
            {
                if (string.IsNullOrEmpty(localizedWhere))
                {
                    localizedWhere = AgeLocalizer.Instance.LocalizeString("%Where");
                }
                whereString = string.Format(" {0} {1}", localizedWhere, this.Where);
            }

            if (!string.IsNullOrEmpty(this.Condition))
            {
                if (string.IsNullOrEmpty(localizedCondition))
                {
                    localizedCondition = AgeLocalizer.Instance.LocalizeString("%Condition");
                }
                conditionString = string.Format(" {0} {1}", localizedCondition, this.Condition);
            }

            if(!string.IsNullOrEmpty(this.TurnDuration))
            {
                if (string.IsNullOrEmpty(localizedTurnSingle))
                {
                    localizedTurnSingle = AgeLocalizer.Instance.LocalizeString("%TurnSymbol");
                }
                // For TurnDuration "3" this gives " (3" followed by the turn symbol and ")",
                // matching BuildDurationString.
                durationString = string.Format(" ({0}{1})", this.TurnDuration, localizedTurnSingle);
            }

            if (!string.IsNullOrEmpty(this.Value))
            {
                // ForceValueHidden blanks only the value; the operator still shows unless
                // ForceOperatorHidden is also set.
                valueString = (this.ForceValueHidden) ? string.Empty : this.Value;
                if (!string.IsNullOrEmpty(valueString))
                {
                    valueString = Gui.ColorizeText(valueString, this.ValueColor);
                }
            }

            if (!string.IsNullOrEmpty(this.IconPrefix))
            {
                iconPrefixString = Gui.ColorizeText(this.IconPrefix, this.IconColor);
            }

            if (!string.IsNullOrEmpty(this.Operator))
            {
                operatorString = (this.ForceOperatorHidden) ? string.Empty : this.Operator;
                if (!string.IsNullOrEmpty(operatorString))
                {
                    // The operator is colored with ValueColor so that it matches the value it
                    // signs.
                    operatorString = Gui.ColorizeText(operatorString, this.ValueColor);
                }
            }

            // 0 : iconPrefixString
            // 1 : operatorString
            // 2 : value
            // 3 : symbol
            // 4 : perString
            // 5 : onString
            // 6 : fromString
            // 7 : byString
            // 8 : whereString
            // 9 : conditionString
            // 10 : durationString
            
            stringBuilder.AppendFormat(localizedValue, iconPrefixString, operatorString, valueString, this.Symbol, perString, onString, fromString, byString , whereString , conditionString, durationString);
        }

        /// <summary>
        /// Requires matching Symbol, context clauses, TurnDuration and ValueFormat, non-zero values
        /// on both sides and no Override on either. Operator is not compared here, and == on
        /// strings treats null and "" as different, so a null clause and an empty one do not match.
        /// </summary>
        protected bool CanPotentiallyBeOptimizedWith(EffectDescription other)
        {
            return
                this.Symbol == other.Symbol &&
                this.ValueFloat != 0f &&
                other.ValueFloat != 0f &&
                this.By == other.By &&
                this.Condition == other.Condition &&
                this.From == other.From &&
                this.Per == other.Per &&
                this.On == other.On &&
                this.Where == other.Where &&
                this.TurnDuration == other.TurnDuration &&
                ValueFormat == other.ValueFormat &&
                string.IsNullOrEmpty(this.Override) && string.IsNullOrEmpty(other.Override);
        }
    }
}
