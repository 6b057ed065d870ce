/*
 * Defines the over-time ship action that locks a ship in a garrison. The action carries a
 * RequestedTurnsCount and EndingPrerequisites read from XML. BuildEntityActionContext wraps a
 * Garrison, passed directly or as a ulong GUID looked up in the repository, into the garrison
 * context that BuildEntityAction needs along with a Ship initiator.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("LockInGarrisonShipAction"), XmlType("LockInGarrisonShipAction")]
public class LockInGarrisonShipActionDefinition : ShipActionDefinition
{
    #region Constructors
    public LockInGarrisonShipActionDefinition()
        : base()
    {
    }
    #endregion

    #region Properties

    [XmlAttribute("RequestedTurnsCount")]
    public int RequestedTurnsCount { get; set; }

    /// <summary>
    /// Each item element name selects the prerequisite subtype stored in the EndingPrerequisites
    /// array.
    /// </summary>
    [XmlArray("EndingPrerequisites")]
    [XmlArrayItem(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    [XmlArrayItem(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlArrayItem(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    public Prerequisite[] EndingPrerequisites { get; set; }

    public override bool ActionOverTime
    {
        get { return true; }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get { return false; }
    }

    public override bool IsContextNeeded
    {
        get { return true; }
    }

    #endregion

    #region Methods
    /// <summary>
    /// The context is checked before the initiator, and a mismatch in either one logs a warning and
    /// returns null.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        EntityActionContext_Garrison contextVector2Int = context as EntityActionContext_Garrison;
        if (contextVector2Int == null)
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_Garrison");
            return null;
        }
        if (!(initiator is Ship))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Ship");
            return null;
        }

        EntityAction action = new LockInGarrisonShipAction(entityActionID, this, initiator as Ship, contextVector2Int);

        return action;
    }

    /// <summary>
    /// Only the first parameter is used. A ulong whose GUID is not found in the repository falls
    /// through to the warning and returns null, as does an empty parameter array.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        if (parameters.Length > 0)
        {
            if ((parameters[0] is Garrison))
            {
                return new EntityActionContext_Garrison((Garrison)parameters[0]);
            }
            if (parameters[0] is ulong)
            {
                GameEntityGUID entityGUID = (GameEntityGUID)(ulong)parameters[0];
                Garrison garrison;
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                if (gameEntityRepositoryService.TryGetValue(entityGUID, out garrison))
                {
                    return new EntityActionContext_Garrison(garrison);
                }
            }
        }

        Game.LogWarning("The given parameters did not allow the function to build the requested context.");
        return null;
    }
    #endregion
}
