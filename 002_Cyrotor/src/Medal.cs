/*
 * A value type that pairs a medal definition with a count; the count is saved as an attribute and
 * the definition as a reference into the medal database. MedalDefinition is an XML-loaded
 * datatable element whose CheckPrerequisites passes only when every prerequisite passes.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;

/// <summary>
/// Being a struct, a copy taken from a collection is separate, so changing Count on that copy
/// leaves the stored medal unchanged.
/// </summary>
public struct Medal : ISerializable
{
    #region Constructors

    public Medal(MedalDefinition definition)
    {
        this.definition = definition;
        // A medal created from a definition alone starts with a count of 1.
        Count = 1;
    }

    public Medal(MedalDefinition definition, int count)
    {
        this.definition = definition;
        Count = count;
    }
    #endregion

    #region Fields
    public int Count;
    MedalDefinition definition;
    #endregion

    public MedalDefinition Definition
    {
        get
        {
            return definition;
        }
    }

    #region Methods

    #region ISerializable
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        Count = serializer.SerializeAttribute<int>("Count", Count);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        var value = new DatabaseElementSerializer<MedalDefinition>(definition, Databases.GetDatabase<MedalDefinition>(false));
        // The definition travels through a DatabaseElementSerializer wrapper bound to the medal
        // database, and the result is cast back to MedalDefinition.
        this.definition = (MedalDefinition)serializer.SerializeElement<DatabaseElementSerializer<MedalDefinition>>("MedalDefinition", value);
    }
    #endregion

    #endregion
}

[XmlRoot("Medal")]
[XmlType("Medal")]
public class MedalDefinition : DatatableElement, IPrerequisiteProvider
{
    #region Contructors 
    public MedalDefinition()
    {
    }
    #endregion

    #region Properties

    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    public virtual Prerequisite[] Prerequisites { get; set; }
    #endregion

    #region Methods

    /// <summary>
    /// A null or empty prerequisite list passes; otherwise the check stops at the first
    /// prerequisite that fails.
    /// </summary>
    public bool CheckPrerequisites(PrerequisiteContext context)
    {
        if (Prerequisites == null)
        {
            return true;
        }

        for (int i = 0; i < Prerequisites.Length; i++)
        {
            if (!Prerequisites[i].Check(context))
            {
                return false;
            }
        }

        return true;
    }

    #endregion
}
