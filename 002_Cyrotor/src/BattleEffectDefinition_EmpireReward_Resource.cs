/*
 * Turns a formula into an empire resource reward when a battle effect hits an entity. The formula
 * text is tokenized once, at the moment InterpreterFormula is assigned. ApplyEffect then fills the
 * shared interpreter context with the simulation objects of whichever roles are present and runs
 * the tokens. It attaches the float result to the target as a resource reward.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

[XmlRoot("BattleEffect_EmpireReward_Resource")]
[XmlType("BattleEffect_EmpireReward_Resource")]
public class BattleEffectDefinition_EmpireReward_Resource : BattleEffectDefinition
{
    #region Fields
    [XmlIgnore]
    public StaticString ResourceName { get; private set; }

    /// <summary>
    /// Reverse Polish tokens built by the InterpreterFormula setter. They stay null until a formula
    /// is assigned.
    /// </summary>
    protected object[] interpreterTokens;
    /// <summary>
    /// One context per definition, reused on every ApplyEffect call. It is cleared and refilled
    /// each time rather than allocated anew.
    /// </summary>
    protected InterpreterContext interpreterContext = new InterpreterContext();
    protected string initialValue = string.Empty;
    #endregion

    #region Properties
    [XmlAttribute("ResourceName")]
    public string XmlSerializableResourceName { get { return (string)this.ResourceName; } set { this.ResourceName = value; } }

    [XmlAttribute("InterpreterFormula")]
    public string InterpreterFormula
    {
        get
        {
            return this.initialValue;
        }

        set
        {
            this.initialValue = value;
            // Tokenizing here means ApplyEffect only has to execute the tokens and never parse the
            // text.
            this.interpreterTokens = Interpreter.TokenizeToReversePolishNotation(value);
        }
    }
    #endregion

    #region Methods
    public override void ApplyEffect(BattleEffectApplicationContext applicationContext, IEncounterReportInstructionsContainer instructionsContainer)
    {
        if (applicationContext == null)
        {
            throw new ArgumentNullException("applicationContext");
        }

        if (applicationContext.Target == null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The given context does not provide a target.");
        }

        // Clearing first stops a role registered by an earlier application, such as Owner, from
        // leaking into this evaluation when that role is now absent.
        interpreterContext.Clear();
        interpreterContext.Register("Target", applicationContext.Target.SimulationObject);

        // Optional roles are registered only when both the entity and its simulation object exist,
        // so the formula cannot rely on them being present.
        if (applicationContext.Initiator != null && applicationContext.Initiator.SimulationObject != null)
        {
            interpreterContext.Register("Initiator", applicationContext.Initiator.SimulationObject);
        }

        if (applicationContext.Owner != null && applicationContext.Owner.SimulationObject != null)
        {
            interpreterContext.Register("Owner", applicationContext.Owner.SimulationObject);
        }

        if (applicationContext.InitiatorTarget != null && applicationContext.InitiatorTarget.SimulationObject != null)
        {
            interpreterContext.Register("InitiatorTarget", applicationContext.InitiatorTarget.SimulationObject);
        }

        object value = Interpreter.Execute(this.interpreterTokens, this.interpreterContext);
        // A result that is not a float only logs a warning, and no reward is added.
        if (value == null || !(value is float))
        {
            Diagnostics.LogWarning("The interpreter has return an invalid value. InitialValue={0}.", this.initialValue);
            return;
        }

        // The reward is keyed by the target's group encounter GUID, and the float is passed
        // through unchanged as the amount.
        applicationContext.Target.AddEmpireReward(new EncounterEmpireReward_Resource(applicationContext.Target.GroupEncounterGUID, this.ResourceName, (float)value), instructionsContainer);
    }
    #endregion
}
