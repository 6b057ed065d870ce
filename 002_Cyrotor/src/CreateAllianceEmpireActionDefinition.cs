/*
 * Defines the alliance-creation diplomatic action and adds nothing to the base diplomatic checks.
 * It only builds a CreateAllianceEmpireAction when the initiator is an Empire and the context is
 * an empire-with-relation context.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("CreateAllianceEmpireAction"), XmlType("CreateAllianceEmpireAction")]
public class CreateAllianceEmpireActionDefinition : EmpireDiplomaticActionDefinition
{
    #region Constructors
    public CreateAllianceEmpireActionDefinition():base()
    {
    }
    #endregion

    #region Methods
    /// <summary>
    /// Either type mismatch logs a warning and returns null instead of an action.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (!(initiator is Empire))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
            return null;
        }
        if (!(context is EntityActionContext_EmpireWithRelation))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
            return null;
        }

        EntityAction action = new CreateAllianceEmpireAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);

        return action;

    }
    #endregion
}
