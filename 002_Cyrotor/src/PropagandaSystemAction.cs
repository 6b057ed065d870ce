/*
 * Runs a propaganda construction on a colonized star system and, while it runs, adds a score
 * modifier to one politics on the system's council populations. The modifier value comes from a
 * formula of how many turns the action has lasted. Load and each client end turn recompute it, the
 * duration counter grows by one per end turn and is saved as an attribute, and finalize forces the
 * value to zero. The action listens to the empire's industry department so it ends when its queued
 * construction is asked to terminate. At turn start it cancels that construction when the cancel
 * prerequisites no longer hold.
 */
#region

using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

#endregion

public class PropagandaSystemAction : StarSystemAction
{
    #region Static Methods
    private static readonly StaticString ReadOnlyPoliticsScoreModifierFormat = "PopulationPoliticalAction{0}";
    private static readonly StaticString ReadOnlyPoliticsScoreModifierCategory = "PopulationPoliticalAction";

    /// <summary>
    /// A single interpreter context is shared by every call to ComputePoliticalScoreGain. Each call
    /// creates it on first use or clears it, then registers Duration afresh.
    /// </summary>
    private static InterpreterContext politicalScoreGainInterpreterContext;
    #endregion

    #region Fields
    private DepartmentOfIndustry departmentOfIndustry;

    /// <summary>
    /// Counts the turns elapsed so far. It is incremented in ClientEndTurn and stored under the
    /// Duration attribute.
    /// </summary>
    private int duration;
    #endregion

    #region Constructors and Finalizers
    public PropagandaSystemAction(ulong entityActionID, EntityActionDefinition definition, ColonizedStarSystem initiator, EntityActionContext_ConstructionInQueue context) : base(entityActionID, definition, initiator, context)
    {
    }

    public PropagandaSystemAction()
    {
    }
    #endregion

    #region Public Members
    public override bool SkipSerialization
    {
        get
        {
            return false;
        }
    }

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.duration = serializer.SerializeAttribute("Duration", this.duration);
    }

    /// <summary>
    /// Evaluates the definition's formula tokens with Duration bound to the given value and casts
    /// the result to float. If the interpreter throws, the error is logged and 0 is returned, so a
    /// failing formula yields no score gain instead of an exception.
    /// </summary>
    public static float ComputePoliticalScoreGain(PropagandaSystemActionDefinition definition, int duration)
    {
        if (politicalScoreGainInterpreterContext == null)
        {
            politicalScoreGainInterpreterContext = new InterpreterContext();
        }
        else
        {
            politicalScoreGainInterpreterContext.Clear();
        }

        lock (politicalScoreGainInterpreterContext)
        {
            politicalScoreGainInterpreterContext.Register("Duration", duration);
            try
            {
                return (float)Interpreter.Execute(definition.PoliticsScoreGainFormulaTokens, politicalScoreGainInterpreterContext);
            }
            catch (Exception e)
            {
                Diagnostics.LogError("An exception has been raised while executing the PoliticsUnlockThreshold formula : {0}", e.ToString());
            }

            return 0f;
        }
    }
    #endregion

    #region Properties
    public PropagandaSystemActionDefinition PropagandaSystemActionDefinition
    {
        get
        {
            return this.Definition as PropagandaSystemActionDefinition;
        }
    }

    public EntityActionContext_ConstructionInQueue Context_ConstructionInQueue
    {
        get
        {
            return this.Context as EntityActionContext_ConstructionInQueue;
        }
    }

    private bool NeedToBeInterrupted
    {
        get
        {
            // True when the system no longer meets the definition's prerequisites as checked with
            // the Cancel flag.
            return !Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(this.ColonizedStarSystem, this.Definition, ConstructionFlags.Cancel);
        }
    }
    #endregion

    #region IEntityAction Members
    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }

        this.departmentOfIndustry = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
        if (this.departmentOfIndustry != null)
        {
            this.departmentOfIndustry.RequestConstructionQueueEntityActionsTermination += DepartmentOfIndustry_RequestConstructionQueueEntityActionsTermination;
        }

        this.RefreshPoliticalScoreGain();
        return true;
    }

    public override void Release()
    {
        if (this.departmentOfIndustry != null)
        {
            this.departmentOfIndustry.RequestConstructionQueueEntityActionsTermination -= DepartmentOfIndustry_RequestConstructionQueueEntityActionsTermination;
            this.departmentOfIndustry = null;
        }

        base.Release();
    }

    public override void ClientEndTurn()
    {
        base.ClientEndTurn();
        // The gain is refreshed before duration grows, and the refresh uses duration + 1. On the
        // first end turn duration is 0, so the formula sees Duration 1, and then duration becomes
        // 1.
        this.RefreshPoliticalScoreGain();
        this.duration++;
    }

    public override void ClientBeginTurn()
    {
        base.ClientBeginTurn();
        if (this.NeedToBeInterrupted)
        {
            this.departmentOfIndustry.ClientCancelConstruction(this.Context_ConstructionInQueue.Construction, this.Context_ConstructionInQueue.Construction.ConstructionContext.StockLocation);
        }
    }

    protected override void ClientFinalize()
    {
        // Forcing 0 overwrites the modifier with zero under the same key used during the action;
        // it does not remove the modifier.
        this.RefreshPoliticalScoreGain(0);
        base.ClientFinalize();
    }
    #endregion

    #region Methods
    /// <summary>
    /// With no forceValue, the gain is computed for duration + 1. Each council population must be a
    /// PopulationStarSystem, which is asserted. Only active politics equal to the definition's
    /// politics receive the modifier, keyed by the definition name inside the format string.
    /// Nothing happens when the definition has no politics.
    /// </summary>
    private void RefreshPoliticalScoreGain(float? forceValue = default(float?))
    {
        if (this.PropagandaSystemActionDefinition.PoliticsDefinition == null)
        {
            return;
        }

        float value = forceValue.HasValue ? forceValue.Value : PropagandaSystemAction.ComputePoliticalScoreGain(this.PropagandaSystemActionDefinition, this.duration + 1);
        foreach (KeyValuePair<StaticString, Population> item in this.ColonizedStarSystem.CouncilPopulationsByAffinity)
        {
            PopulationStarSystem populationStarSystem = item.Value as PopulationStarSystem;
            Game.AssertNotNull(populationStarSystem);

            for (int index = 0; index < populationStarSystem.ActivePolitics.Count; index++)
            {
                PopulationActivePolitics populationActivePolitics = populationStarSystem.ActivePolitics[index];
                if (populationActivePolitics.Politics != this.PropagandaSystemActionDefinition.PoliticsDefinition)
                {
                    continue;
                }

                populationActivePolitics.SetScoreModifier(string.Format(ReadOnlyPoliticsScoreModifierFormat, this.Definition.Name), ReadOnlyPoliticsScoreModifierCategory, value, true);
            }
        }
    }

    private void DepartmentOfIndustry_RequestConstructionQueueEntityActionsTermination(object sender, Construction construction)
    {
        // Only the construction this action was queued with, matched by GUID, ends the action.
        // TerminateAction runs first and ClientExecute follows it.
        if (construction.GUID == this.Context_ConstructionInQueue.Construction.GUID)
        {
            TerminateAction();
            ClientExecute();
        }
    }
    #endregion
}
