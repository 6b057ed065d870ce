using System.Xml.Serialization;



/// <summary>
/// Represents information about transition between <see cref="DiplomaticRelationState"/>. It can be for instance 
/// a timer of a time a condition is satisfied.
/// </summary>
public abstract class DiplomaticRelationStateTransition
{
    /// <summary>
    /// The XML string is converted to and from StaticString. Outside subclasses, this setter is the
    /// only way DestinationState gets set.
    /// </summary>
    [XmlAttribute(AttributeName = "DestinationState")]
    public string XmlSerializableDestinationState
    {
        get { return (string)this.DestinationState; }
        set { this.DestinationState = (Cyrotor.StaticString)value; }
    }


    /// <summary>
    /// The default is false. Prerequisite transitions override it to true.
    /// </summary>
    [XmlIgnore]
    public virtual bool ApplyOnOtherAsWell
    {
        get
        {
            return false;
        }
    }


    [XmlIgnore]
    public Cyrotor.StaticString DestinationState { get; protected set; }



    /// <summary>
    /// Returns true when the relation should move to DestinationState now.
    /// </summary>
    public abstract bool IsApplicable(DiplomaticRelation diplomaticRelation);
}
