/*
 * Holds the data-driven formulas for triggering quests: a per-turn refill amount, and a base
 * probability that depends on how many technologies an empire has unlocked. Both are read from
 * XML, and a missing element makes its getter return 1. Formula keeps the interpreter text
 * together with its tokenized form. TechnologyCountEvaluator picks one threshold's Formula and
 * evaluates it with the same interpreter context.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Describes the probability for triggering quests.
/// </summary>
public class QuestTriggeringProbabilityDefinition : DatatableElement
{
    #region Default Classes
    public QuestTriggeringProbabilityDefinition()
    {
    }
    #endregion

    #region XmlSerializable Members
    [XmlElement(ElementName = "RefillPerTurn", Type = typeof(Formula))]
    public Formula RefillFormula
    {
        get;
        set;
    }

    [XmlElement(ElementName = "BaseProbability", Type = typeof(TechnologyCountEvaluator))]
    public TechnologyCountEvaluator BaseProbabilityEvaluator
    {
        get;
        set;
    }
    #endregion

    /// <summary>
    /// Returns 1 when no RefillPerTurn element was loaded. Otherwise it returns the formula result,
    /// which is 0 when evaluation fails.
    /// </summary>
    public float GetRefillPerTurn(InterpreterContext context)
    {
        if (RefillFormula != null)
        {
            return RefillFormula.GetValue(context);
        }
        return 1f;
    }

    /// <summary>
    /// Returns 1 when no BaseProbability element was loaded. If one is present but no threshold
    /// matches, the evaluator yields 0 instead.
    /// </summary>
    public float GetBaseProbability(InterpreterContext context, Empire empire)
    {
        if (BaseProbabilityEvaluator != null)
        {
            return BaseProbabilityEvaluator.GetValue(context, empire);
        }
        return 1f;
    }

    #region Nested Classes

    public class TechnologyCountEvaluator
    {
        #region Default Classes
        public TechnologyCountEvaluator()
        {
        }
        #endregion

        #region XmlSerializable Members
        [XmlElement("TechnologyThreshold", Type = typeof(TechnologyThreshold))]
        public TechnologyThreshold[] TechnologyThresholds
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Returns the value of the formula matching the specified empire's technology count.
        /// </summary>
        /// <param name="context">
        /// The simulation context.
        /// </param>
        /// <param name="empire">
        /// The empire.
        /// </param>
        /// <returns>
        /// The evaluated value.
        /// </returns>
        public float GetValue(InterpreterContext context, Empire empire)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            // The context must hold a SimulationObject under ContextName, which is asserted here.
            // Thresholds, however, are chosen from the empire argument.
            SimulationObject contextObject = context.GetValue(InterpreterContext.ContextName) as SimulationObject;
            Game.AssertNotNull(contextObject);
            if (this.TechnologyThresholds != null)
            {
                // Because minCount starts at -1 and the comparison is strict, a threshold whose
                // minimum is below 0 is never chosen, while a minimum of 0 always qualifies.
                int minCount = -1;
                TechnologyThreshold thresholdFormula = null;
                DepartmentOfScience science = empire.GetAgency<DepartmentOfScience>();
                int techCount = science.UnlockedTechnologyCount;
                for (int i = 0; i < this.TechnologyThresholds.Length; i++)
                {
                    // Keeps the highest minimum that does not exceed the tech count; for equal
                    // minimums, the first one listed wins. Example: minimums 0, 5 and 10 with 7
                    // technologies unlocked select the threshold with minimum 5.
                    if (techCount >= this.TechnologyThresholds[i].MinimumTechnologyCount && minCount < this.TechnologyThresholds[i].MinimumTechnologyCount)
                    {
                        minCount = this.TechnologyThresholds[i].MinimumTechnologyCount;
                        thresholdFormula = this.TechnologyThresholds[i];
                    }
                }
                if (thresholdFormula != null)
                {
                    return thresholdFormula.Formula.GetValue(context);
                }
            }
            // Reached when there are no thresholds, or when the count is below every minimum, for
            // example minimums 3 and 5 with 2 technologies unlocked.
            return 0f;
        }

        #region Nested Classes
        public class TechnologyThreshold
        {
            #region Default Classes
            public TechnologyThreshold()
            {
            }
            #endregion

            #region XmlSerializable Members
            /// <summary>
            /// GetValue above compares this against DepartmentOfScience.UnlockedTechnologyCount.
            /// </summary>
            [XmlAttribute("MinimumTechnologyCount")]
            public int MinimumTechnologyCount
            {
                get;
                set;
            }

            [XmlElement("Formula", Type = typeof(Formula))]
            public Formula Formula
            {
                get;
                set;
            }
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// A formula evaluated by the interpreter.
    /// </summary>
    public class Formula
    {
        #region Fields
        private object[] interpreterTokens;

        private string initialValue = string.Empty;
        #endregion

        #region Default Class
        /// <summary>
        /// Initializes a new instance of the <see cref="Formula"/> class.
        /// </summary>
        public Formula()
        {
        }
        #endregion

        #region XmlSerializable Members

        /// <summary>
        /// Gets or sets the interpreter value.
        /// </summary>
        /// <value>
        /// The interpreter value.
        /// </value>
        [XmlText]
        public string InterpreterValue
        {
            get
            {
                return this.initialValue;
            }

            set
            {
                this.initialValue = value;
                // Tokenizes once, on assignment, which happens during XML loading. GetValue then
                // only executes the stored reverse Polish tokens.
                this.interpreterTokens = Interpreter.TokenizeToReversePolishNotation(value);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the final value of the formula.
        /// </summary>
        /// <param name="context">
        /// The context that will be used when evaluating the interpreter.
        /// </param>
        /// <returns>
        /// A <see cref="float"/> value.
        /// </returns>
        public float GetValue(InterpreterContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            try
            {
                object value = Interpreter.Execute(this.interpreterTokens, context);
                // Only a boxed float is accepted. An int, a double or a null result is logged and
                // turned into 0.
                if (value == null || !(value is float))
                {
                    Diagnostics.LogWarning("The interpreter has returned an invalid value ({1}), initial value was ({0}).", this.initialValue, value ?? "null");
                    return 0f;
                }
                return (float)value;
            }
            catch (Exception exception)
            {
                // Any interpreter exception is logged and mapped to 0, so the only exception
                // callers see from this method is the null-context check.
                Diagnostics.LogException(exception);
                return 0.0f;
            }
        }
        #endregion
    }
    #endregion

}
