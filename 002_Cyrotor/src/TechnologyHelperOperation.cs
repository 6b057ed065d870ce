/*
 * Evaluates one node of a helper score expression tree read from XML. Each operand, whether a
 * nested operation, an integer or another item kind, is evaluated against the same context, and
 * the results are combined with the chosen operator. PostDeserialization checks the operand count
 * and passes the owning definition name down the tree for error messages.
 */
#region
using Cyrotor;
using System;
using System.Xml.Serialization;
#endregion

public class TechnologyHelperOperation : TechnologyHelperOperationItem
{
    public enum OperatorType
    {
        Addition = 0,
        Subtraction = 1,
        Multiplication = 2,
        Division = 3,
        Min = 4,
        Max = 5,
    }

    public TechnologyHelperOperation()
    {
    }

    [XmlElement(ElementName = "Operation", Type = typeof(TechnologyHelperOperation))]
    [XmlElement(ElementName = "Int", Type = typeof(TechnologyHelperOperationInt))]
    [XmlElement(ElementName = "Value", Type = typeof(TechnologyHelperOperationValue))]
    [XmlElement(ElementName = "RefinedProperty", Type = typeof(TechnologyHelperOperationRefinedProperty))]
    public TechnologyHelperOperationItem[] Items { get; set; }

    /// <summary>
    /// Read from an XML attribute; when the attribute is absent it keeps the enum's zero value,
    /// Addition.
    /// </summary>
    [XmlAttribute]
    public OperatorType Operator { get; set; }

    public override float GetValue(TechnologyHelperOperationContext context)
    {
        // All operands are evaluated before the operator is applied, even when Division later
        // returns early.
        float[] innerResults = new float[this.Items.Length];
        for (int i = 0; i < this.Items.Length; i++)
        {
            innerResults[i] = this.Items[i].GetValue(context);
        }
        float totalValue = 0f;
        switch (this.Operator)
        {
            // Addition starts from 0 and Multiplication from 1, so an empty list yields that
            // starting value. Subtraction, Division, Min and Max start from the first result and
            // need at least one operand. Example: Subtraction of [10, 3, 2] gives 10 - 3 - 2 = 5.
            case OperatorType.Addition:
                {
                    for (int i = 0; i < innerResults.Length; i++)
                    {
                        totalValue += innerResults[i];
                    }
                    break;
                }
            case OperatorType.Subtraction:
                {
                    totalValue = innerResults[0];
                    for (int i = 1; i < innerResults.Length; i++)
                    {
                        totalValue -= innerResults[i];
                    }
                    break;
                }
            case OperatorType.Multiplication:
                {
                    totalValue = 1;
                    for (int i = 0; i < innerResults.Length; i++)
                    {
                        totalValue *= innerResults[i];
                    }
                    break;
                }
            case OperatorType.Division:
                {
                    totalValue = innerResults[0];
                    for (int i = 1; i < innerResults.Length; i++)
                    {
                        // Any zero divisor returns positive infinity at once, whatever the
                        // numerator. For example, [12, 3, 2] gives 2, while [5, 0, 2] gives
                        // infinity.
                        if (innerResults[i] == 0.0f)
                        {
                            return float.PositiveInfinity;
                        }
                        totalValue /= innerResults[i];
                    }
                    break;
                }
            case OperatorType.Min:
                {
                    totalValue = innerResults[0];
                    for (int i = 1; i < innerResults.Length; i++)
                    {
                        totalValue = Math.Min(totalValue, innerResults[i]);
                    }
                    break;
                }
            case OperatorType.Max:
                {
                    totalValue = innerResults[0];
                    for (int i = 1; i < innerResults.Length; i++)
                    {
                        totalValue = Math.Max(totalValue, innerResults[i]);
                    }
                    break;
                }
        }

        return totalValue;
    }

    public override void PostDeserialization(StaticString definitionName)
    {
        base.PostDeserialization(definitionName);
        // A null or single-operand list is logged, and because of the early return a lone operand
        // is not post-processed.
        if (this.Items == null)
        {
            Data.LogError("{0} of {1} has no operands", this.GetType(), definitionName);
            return;
        }

        if (this.Items.Length == 1)
        {
            Data.LogError("{0} of {1} has only one operand", this.GetType(), definitionName);
            return;
        }

        // Passes the definition name down so errors in nested operands name the owning definition.
        for (int i = 0; i < this.Items.Length; i++)
        {
            this.Items[i].PostDeserialization(definitionName);
        }
    }
}
