/*
 * Turns a formula into an empire reward that spawns ships of a named design when a battle effect
 * hits an entity. The formula is tokenized when InterpreterFormula is assigned. ApplyEffect then
 * registers the simulation objects of the available roles in a reused interpreter context,
 * evaluates the tokens and hands the result to the target as a ship-spawn reward.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

[XmlRoot("BattleEffect_EmpireReward_SpawnShips")]
[XmlType("BattleEffect_EmpireReward_SpawnShips")]
public class BattleEffectDefinition_EmpireReward_SpawnShips : BattleEffectDefinition
{
    #region Fields
    [XmlIgnore]
    public StaticString ShipDesignName { get; private set; }

    /// <summary>
    /// Tokens produced by the InterpreterFormula setter. They are null until a formula has been
    /// set.
    /// </summary>
    protected object[] interpreterTokens;
    /// <summary>
    /// Shared across calls on this definition, and cleared at the start of each ApplyEffect.
    /// </summary>
    protected InterpreterContext interpreterContext = new InterpreterContext();
    protected string initialValue = string.Empty;
    #endregion

    #region Properties
    [XmlAttribute("ShipDesignName")]
    public string XmlSerializableShipDesignName { get { return (string)this.ShipDesignName; } set { this.ShipDesignName = value; } }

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

        // Without this clear, a role registered during a previous application would still be
        // visible to the formula.
        interpreterContext.Clear();
        interpreterContext.Register("Target", applicationContext.Target.SimulationObject);

        // Initiator, Owner and InitiatorTarget are only registered when their simulation objects
        // exist.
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
        // A non-float result is logged with the formula text, and nothing is rewarded.
        if (value == null || !(value is float))
        {
            Diagnostics.LogWarning("The interpreter has return an invalid value. InitialValue={0}.", this.initialValue);
            return;
        }

        // The float count is cast to int, which truncates toward zero, so a formula result of 2.9
        // spawns 2 ships.
        applicationContext.Target.AddEmpireReward(new EncounterEmpireReward_SpawnShips(applicationContext.Target.GroupEncounterGUID, this.ShipDesignName, (int)(float)value), instructionsContainer);
    }
    #endregion
}
