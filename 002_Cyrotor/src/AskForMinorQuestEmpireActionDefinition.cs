/*
 * Defines the diplomatic action through which an empire asks a minor empire for a quest.
 * BuildEntityAction turns an Empire initiator and an empire-with-relation context into an
 * AskForMinorQuestEmpireAction, and returns null with a warning otherwise. CheckContext rejects
 * targets that are being integrated, that are owned through Slavery or Integration, or that
 * already have a minor-faction quest running for the initiator. It finds such a quest through
 * GetQuestInProgress and then defers to the base diplomatic checks.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("AskForMinorQuestEmpireActionDefinition"), XmlType("AskForMinorQuestEmpireActionDefinition")]
public class AskForMinorQuestEmpireActionDefinition : EmpireDiplomaticActionDefinition
{
    #region Constructors
    public AskForMinorQuestEmpireActionDefinition():base()
    {
    }
    #endregion

    #region Methods
    /// <summary>
    /// Both the initiator type and the context type are checked before construction, and a null
    /// return means no action is built.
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

        EntityAction action = new AskForMinorQuestEmpireAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);

        return action;
    }

    /// <summary>
    /// Scans the empire's in-progress quest journal and returns the first quest whose category is
    /// the minor-faction category and whose context GUID equals the minor empire's GUID. It returns
    /// null if the empire has no DepartmentOfInternalAffairs or no quest matches. Example: a
    /// running minor-faction quest tied to another minor empire is skipped.
    /// </summary>
    public Quest GetQuestInProgress(Empire empire, MinorEmpire minorEmpire)
    {
        DepartmentOfInternalAffairs departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
        if (departmentOfInternalAffairs != null)
        {
            ReadOnlyCollection<Quest> collection = departmentOfInternalAffairs.QuestJournal.Read(QuestState.InProgress);
            for (int i = 0; i < collection.Count; i++)
            {
                Quest quest = collection[i];
                GameEntityGUID contextGUID = quest.ContextGUID;
                if (quest.QuestDefinition.Category == QuestDefinition.CategoryMinorFaction)
                {
                    if (contextGUID == minorEmpire.GUID)
                    {
                        return quest;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// A null context skips every target check below and is judged by the base check alone.
    /// </summary>
    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (context != null)
        {
            EntityActionContext_EmpireWithRelation relation = context as EntityActionContext_EmpireWithRelation;
            if (relation == null)
            {
                // These early rejections return false without recording a failure flag.
                return false;
            }

            MinorEmpire targetMinorEmpire = relation.MinorEmpire;
            if (targetMinorEmpire == null)
            {
                return false;
            }

            if (targetMinorEmpire.IsBeingIntegrated)
            {
                return false;
            }
            // Only Slavery and Integration ownership block the request; any other ownership type
            // falls through.
            switch (targetMinorEmpire.OwnershipType)
			{
                case MinorEmpireOwnershipType.Slavery:
                case MinorEmpireOwnershipType.Integration:
                    return false;
			}

            // Only this rejection records a failure flag, so callers can tell why the request was
            // refused.
            Quest questInProgress = GetQuestInProgress(initiator.GetEmpire(), targetMinorEmpire);
            if (questInProgress != null)
            {
                FailureInfo.Add(FailureFlags.MinorFactionQuestAlreadyInProgress, failureInfos);
                return false;
            }
        }

        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }

        return true;
    }
    #endregion
}
