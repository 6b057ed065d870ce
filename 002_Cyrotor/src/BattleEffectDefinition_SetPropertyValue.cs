/*
 * Changes one simulation property of a battle target by the result of a formula. Setting
 * InterpreterFormula tokenizes the text. ApplyEffect first checks that the target has a simulation
 * object, that a formula exists, and that the named property exists and is sealed. It then
 * evaluates the formula against the registered roles, refreshes the target and writes a new base
 * value. Depending on Operation, that value is the formula result alone, or the current value plus
 * or minus it.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

[XmlRoot("BattleEffect_SetPropertyValue")]
[XmlType("BattleEffect_SetPropertyValue")]
public class BattleEffectDefinition_SetPropertyValue : BattleEffectDefinition
{
    #region Constants
    /// <summary>
    /// Role names under which the simulation objects are registered in the interpreter context. The
    /// formula refers to the roles by these names.
    /// </summary>
    private static StaticString interpreterContextTargetName = "Target";
    private static StaticString interpreterContextInitiatorName = "Initiator";
    private static StaticString interpreterContextInitiatorTargetName = "InitiatorTarget";
    private static StaticString interpreterContextOwnerName = "Owner";
    #endregion

    #region Fields
    [XmlIgnore]
    public StaticString PropertyName { get; set; }

    protected object[] interpreterTokens;
    protected InterpreterContext interpreterContext = new InterpreterContext();
    protected string initialValue = string.Empty;
    #endregion

    #region Constructors
    /// <summary>
    /// Addition is the default, so XML that omits the Operation attribute adds the formula result
    /// to the property.
    /// </summary>
    public BattleEffectDefinition_SetPropertyValue()
        : base()
    {
        this.Operation = OperationType.Addition;
    }
    #endregion

    #region Enumerations
    public enum OperationType
    {
        Set,
        Addition,
        Subtraction
    }
    #endregion

    #region Properties
    [XmlAttribute("PropertyName")]
    public string XmlSerializablePropertyName { get { return (string)this.PropertyName; } set { this.PropertyName = value; } }

    [XmlAttribute("Operation")]
    public OperationType Operation { get; set; }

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

        if (applicationContext.Target == null || applicationContext.Target.SimulationObject == null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The given context does not provide a target with a valid simulation object.");
        }

        // Tokens are only built by the InterpreterFormula setter, so a definition whose formula
        // was never set fails here.
        if (this.interpreterTokens == null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The battle effect {0} does not define a valid interpreter formula.", this.Name);
        }

        IBattleSimulationEntity applicationTarget = applicationContext.Target;
        if (applicationTarget == null)
        {
            return;
        }

        // A missing property is an error, not a silent skip.
        SimulationProperty property = applicationTarget.SimulationObject.GetProperty(this.PropertyName);
        if (property == null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The simulation object of {0} does have any property named {1}.", applicationTarget.Name, this.PropertyName);
        }

        // Only properties whose descriptor is sealed may be targeted; any other property throws.
        if (property.PropertyDescriptor.IsSealed == false)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The property {0} of simulation object {1} must be sealed.", this.PropertyName, applicationTarget.Name);
        }

        // The reused context is cleared so that roles from a previous call cannot leak into this
        // one.
        this.interpreterContext.Clear();
        this.interpreterContext.Register(interpreterContextTargetName, applicationContext.Target.SimulationObject);
        if (applicationContext.Initiator != null && applicationContext.Initiator.SimulationObject != null)
        {
            this.interpreterContext.Register(interpreterContextInitiatorName, applicationContext.Initiator.SimulationObject);
        }

        if (applicationContext.Owner != null && applicationContext.Owner.SimulationObject != null)
        {
            this.interpreterContext.Register(interpreterContextOwnerName, applicationContext.Owner.SimulationObject);
        }

        if (applicationContext.InitiatorTarget != null && applicationContext.InitiatorTarget.SimulationObject != null)
        {
            this.interpreterContext.Register(interpreterContextInitiatorTargetName, applicationContext.InitiatorTarget.SimulationObject);
        }

        // A non-float result logs a warning and returns before the target is refreshed or changed.
        object value = Interpreter.Execute(this.interpreterTokens, this.interpreterContext);
        if (value == null || !(value is float))
        {
            Diagnostics.LogWarning("The interpreter has return an invalid value. InitialValue={0}.", this.initialValue);
            return;
        }

        // Refresh the simulation object of the target, in case some new modifiers do affect it.
        applicationTarget.SimulationObject.Refresh();

        // Retrieve the property value of the simulation object. 
        float targetPropertyValue = property.Value;

        // The simulation object can the be updated : the modification on the base value of the property will trigger 
        // changes onto the modifier values, hence the refresh.
        switch (this.Operation)
        {
            // Set ignores the current value and writes the formula result directly as the base
            // value.
            case OperationType.Set:
                applicationTarget.SetPropertyBaseValue(this.PropertyName, (float)value, instructionsContainer);
                break;

            case OperationType.Addition:
                // The refreshed Value, which may include modifiers, becomes the basis of the new
                // base value. If Value is 10 and the formula gives 3, the base becomes 13.
                applicationTarget.SetPropertyBaseValue(this.PropertyName, targetPropertyValue + (float)value, instructionsContainer);
                break;

            case OperationType.Subtraction:
                // If Value is 10 and the formula gives 3, the base value becomes 7.
                applicationTarget.SetPropertyBaseValue(this.PropertyName, targetPropertyValue - (float)value, instructionsContainer);
                break;
        }
    }
    #endregion
}
