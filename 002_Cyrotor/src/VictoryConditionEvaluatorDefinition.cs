/*
 * Abstract base for the rules that judge a victory condition, declaring how subclasses compute
 * score, progress, discrete values and the win check from an interpreter context.
 */
using Cyrotor.Unity.Framework;
using System.Xml;
using System.Xml.Serialization;

public abstract class VictoryConditionEvaluatorDefinition
{
    [XmlElement("Alert")]
    public VictoryConditionAlert[] Alerts { get; set; }

    public abstract float ComputeScore(InterpreterContext context);

    public abstract float ComputeProgress(InterpreterContext context);

    public abstract int ComputeDiscreteProgress(InterpreterContext context);

    public abstract int ComputeDiscreteObjective(InterpreterContext context);

    public abstract bool Evaluate(InterpreterContext context);

    /// <summary>
    /// Passes the owning condition to each alert; a null alert list is allowed and skipped.
    /// </summary>
    public virtual void PostDeserialization(VictoryConditionDefinition victoryCondition)
    {
        if (this.Alerts != null)
        {
            for (int i = 0; i < this.Alerts.Length; i++)
            {
                this.Alerts[i].PostDeserialization(victoryCondition);
            }
        }
    }
}
