/*
 * Counts an empire's colonized star systems whose net growth, production, money, research and
 * empire-point values each reach optional per-system minimums. It succeeds once that count reaches
 * the required system count, and returns Running until then. Initialize must run first, binding
 * the empire and count inputs, which are required, and any resource inputs that are present to
 * their quest variables. Execute calls CheckResourceAmount once per resource for each system, and
 * a resource with no input always passes.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Gui;

using PropertyType = System.String;

    public class QuestExecutionTreeCondition_SystemsHaveFidsi : QuestExecutionTreeCondition
    {
        #region Constructor

        public QuestExecutionTreeCondition_SystemsHaveFidsi()
        {
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Adds nothing beyond the base attributes, because every input here is handled as an
        /// element.
        /// </summary>
        public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            base.SerializeAttributes(serializer, versionProvider);
        }

        public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
            base.SerializeElements(serializer, versionProvider);
            // Each call assigns the serializer's result back to its property.
            this.InputCount = serializer.SerializeElement<QuestInputArgument>("InputCount", this.InputCount);
            this.InputEmpire = serializer.SerializeElement<QuestInputArgument>("InputEmpire", this.InputEmpire);
            this.InputFood = serializer.SerializeElement<QuestInputArgument>("InputFood", this.InputFood);
            this.InputIndustry = serializer.SerializeElement<QuestInputArgument>("InputIndustry", this.InputIndustry);
            this.InputDust = serializer.SerializeElement<QuestInputArgument>("InputDust", this.InputDust);
            this.InputScience = serializer.SerializeElement<QuestInputArgument>("InputScience", this.InputScience);
            this.InputInfluence = serializer.SerializeElement<QuestInputArgument>("InputInfluence", this.InputInfluence);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Required: Initialize asserts that it is present, and Execute fails if it does not yield
        /// an Empire.
        /// </summary>
        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
        public QuestInputArgument InputEmpire { get; set; }

        /// <summary>
        /// Required number of qualifying systems. Execute compares it using greater-than-or-equal.
        /// </summary>
        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SystemCount")]
        public QuestInputArgument InputCount { get; set; }

        /// <summary>
        /// Each resource input is optional. When one is null, that resource never excludes a
        /// system.
        /// </summary>
        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NetGrowth")]
        [DefaultValue(null)]
        public QuestInputArgument InputFood { get; set; }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NetProduction")]
        [DefaultValue(null)]
        public QuestInputArgument InputIndustry { get; set; }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NetMoney")]
        [DefaultValue(null)]
        public QuestInputArgument InputDust { get; set; }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NetResearch")]
        [DefaultValue(null)]
        public QuestInputArgument InputScience { get; set; }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NetEmpirePoint")]
        [DefaultValue(null)]
        public QuestInputArgument InputInfluence { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Binds every input to its quest variable by name. A resource input that is present and
        /// fails to bind makes Initialize return false at once. The result then depends on the
        /// count and empire inputs.
        /// </summary>
        public override bool Initialize(IQuestInitializationContext context)
        {
            if (!base.Initialize(context))
                return false;

            // Asserted before being dereferenced, because the count and empire inputs have no null
            // branch as the resource inputs do.
            Game.AssertNotNull(InputCount);
            this.InputCount = new QuestInputArgument(this.InputCount.VarName, context.RetrieveQuestVariableByName(this.InputCount.VarName));

            Game.AssertNotNull(InputEmpire);
            this.InputEmpire = new QuestInputArgument(this.InputEmpire.VarName, context.RetrieveQuestVariableByName(this.InputEmpire.VarName));

            if (this.InputFood != null)
            {
                this.InputFood = new QuestInputArgument(this.InputFood.VarName, context.RetrieveQuestVariableByName(this.InputFood.VarName));
                if (!this.InputFood.IsValid)
                    return false;
            }

            if (this.InputIndustry != null)
            {
                this.InputIndustry = new QuestInputArgument(this.InputIndustry.VarName, context.RetrieveQuestVariableByName(this.InputIndustry.VarName));
                if (!this.InputIndustry.IsValid)
                    return false;
            }

            if (this.InputDust != null)
            {
                this.InputDust = new QuestInputArgument(this.InputDust.VarName, context.RetrieveQuestVariableByName(this.InputDust.VarName));
                if (!this.InputDust.IsValid)
                    return false;
            }

            if (this.InputScience != null)
            {
                this.InputScience = new QuestInputArgument(this.InputScience.VarName, context.RetrieveQuestVariableByName(this.InputScience.VarName));
                if (!this.InputScience.IsValid)
                    return false;
            }

            if (this.InputInfluence != null)
            {
                this.InputInfluence = new QuestInputArgument(this.InputInfluence.VarName, context.RetrieveQuestVariableByName(this.InputInfluence.VarName));
                if (!this.InputInfluence.IsValid)
                    return false;
            }

            // The validity of the count and empire inputs is checked only here, after every
            // optional input has bound.
            return InputCount.IsValid && InputEmpire.IsValid;
        }

        /// <summary>
        /// Fails only when the empire cannot be read. Otherwise it returns Success or Running
        /// depending on how many systems qualify.
        /// </summary>
        public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
        {
            Empire empire;
            if (!this.InputEmpire.TryGetValue<Empire>(out empire))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire.", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
                return QuestExecutionState.Failure;
            }

            int qualifiedSystemsCount = 0;

            int count;
            // Unlike the empire input, a bad count is only logged, and evaluation goes on.
            if (!InputCount.TryGetValue<Int32>(out count))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid count.", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
            }

            DepartmentOfTheInterior doi = empire.GetAgency<DepartmentOfTheInterior>();


            // Because && short-circuits, the first resource that fails stops the checks for that
            // system. Later inputs are then not evaluated or logged for it.
            for (int i = 0; i < doi.ColonizedStarSystems.Count; i++)
            {
                var colonizedStarSystem = doi.ColonizedStarSystems[i];
                if (
                    CheckResourceAmount(context, InputFood, colonizedStarSystem, SimulationProperties.StarSystem.NetSystemGrowth) &&
                    CheckResourceAmount(context, InputIndustry, colonizedStarSystem, SimulationProperties.StarSystem.NetSystemProduction) && 
                    CheckResourceAmount(context, InputDust, colonizedStarSystem, SimulationProperties.StarSystem.NetSystemMoney) && 
                    CheckResourceAmount(context, InputScience, colonizedStarSystem, SimulationProperties.StarSystem.NetSystemResearch) &&
                    CheckResourceAmount(context, InputInfluence, colonizedStarSystem, SimulationProperties.StarSystem.NetSystemEmpirePoint)
                    )
                {
                    ++qualifiedSystemsCount;
                }
            }

            // For example, with a count of 2, two qualifying systems out of three give Success,
            // and one qualifying system gives Running.
            if (qualifiedSystemsCount >= count)
            {
                return QuestExecutionState.Success;
            }
            else 
            {
                return QuestExecutionState.Running;
            }
        }

        /// <summary>
        /// Returns false only when a readable amount is greater than the object's property value. A
        /// null argument, or one that cannot be read as an Int32, passes. In the unreadable case an
        /// error is logged first.
        /// </summary>
        private bool CheckResourceAmount(IQuestExecutionContext context, QuestInputArgument amountVariable, Cyrotor.Unity.Simulation.SimulationObject simObject, Cyrotor.StaticString resourcePropertyName)
        {
            if (amountVariable != null)
            {
                int amount;
                if (!amountVariable.TryGetValue<Int32>(out amount))
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid {2} amount !", new object[] { context.QuestDefinition.Name, this.GetType().ToString(), resourcePropertyName });
                }
                else
                {
                    // An equal value passes: an amount of 5 against a property value of 5
                    // qualifies, while 4.5 does not.
                    if (amount > simObject.GetPropertyValue(resourcePropertyName))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion
    }
