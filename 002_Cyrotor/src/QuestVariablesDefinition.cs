using System.Xml.Serialization;

/// <summary>
/// Describes the variables used by a quest.
/// </summary>
public class QuestVariablesDefinition
{
    #region Default Class
    public QuestVariablesDefinition()
    {
    }
    #endregion

    #region XmlSerializable Members
    /// <summary>
    /// Each element name maps to its own subtype. All of them go into one array in document order.
    /// </summary>
    [XmlElement(ElementName = "Var", Type = typeof(QuestVariableDefinition))]
    [XmlElement(ElementName = "DroplistVar", Type = typeof(QuestDroplistVariableDefinition))]
    [XmlElement(ElementName = "LocalizationVar", Type = typeof(QuestLocalizationVariableDefinition))]
    [XmlElement(ElementName = "InterpretedVar", Type = typeof(QuestInterpretedVariableDefinition))]
    public QuestVariableDefinition[] Variables
    {
        get;
        set;
    }
    #endregion

    /// <summary>
    /// Finds a variable definition by its name.
    /// </summary>
    /// <param name="varName">Variable name.</param>
    /// <returns>A variable definition or a null reference.</returns>
    public QuestVariableDefinition FindVariableDefinitionByName(string varName)
    {
        if (this.Variables != null)
        {
            for (int i = 0; i < this.Variables.Length; i++)
            {
                var variable = this.Variables[i];
                if (variable.VarName == varName)
                {
                    return variable;
                }
            }
        }

        return null;
    }
}
