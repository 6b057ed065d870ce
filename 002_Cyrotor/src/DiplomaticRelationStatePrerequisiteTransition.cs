/*
 * A transition that depends on path prerequisites evaluated against the relation's owner empire.
 * It overrides ApplyOnOtherAsWell to return true, while the base class returns false.
 */
using System;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;


public class DiplomaticRelationStatePrerequisiteTransition : DiplomaticRelationStateTransition, IPrerequisiteProvider
{
    public DiplomaticRelationStatePrerequisiteTransition()
    {
    }


    [XmlIgnore]
    public override bool ApplyOnOtherAsWell
    {
        get
        {
            return true;
        }
    }


    [XmlIgnore]
    public virtual Prerequisite[] Prerequisites
    {
        get
        {
            return XmlSerializablePrerequisites;
        }
    }


    [XmlElement(ElementName = "PathPrerequisite", Type = typeof(PathPrerequisite))]
    public Prerequisite[] XmlSerializablePrerequisites { get; set; }


    /// <summary>
    /// An absent or empty prerequisite list makes the transition applicable at once. Otherwise the
    /// result comes from PrerequisiteHelper.CheckPrerequisites, with the owner empire and this
    /// object as the prerequisite provider.
    /// </summary>
    public override bool IsApplicable(DiplomaticRelation diplomaticRelation)
    {
        if (this.Prerequisites == null || this.Prerequisites.Length == 0)
        {
            return true;
        }
        
        Empire ownerEmpire = diplomaticRelation.GetOwnerEmpire();
        Game.AssertNotNull(ownerEmpire);
        bool result = PrerequisiteHelper.CheckPrerequisites(ownerEmpire, this);
        return result;
    }
}
