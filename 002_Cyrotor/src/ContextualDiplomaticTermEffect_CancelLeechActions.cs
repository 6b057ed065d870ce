/*
 * Effect that cancels the choosing empire's resource-transfer fleet actions on systems owned by
 * the other empire, and describes itself with a single fixed key.
 */
using System.Collections.Generic;
using Cyrotor;




using Cyrotor.Unity;

public class ContextualDiplomaticTermEffect_CancelLeechActions : ContextualDiplomaticTermEffect
{
    // Fields
    private StaticString effectDescription = (StaticString)"%ContextualDiplomacyCancelLeechActionsEffectTitle";

    // Methods
    public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
    {
        // Adds the localization key as it is, without localizing it.
        effectDescriptions.Add((string)effectDescription);
    }

    public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
    {
        DepartmentOfLabour labourAgency = empireWithChoice.GetAgency<DepartmentOfLabour>();
        Game.AssertNotNull(labourAgency);
        // Only TransferResourcesFleetAction entries whose context system belongs to otherEmpire
        // match; other actions keep running.
        labourAgency.ClientCancelActions(match => match is TransferResourcesFleetAction && ((TransferResourcesFleetAction)match).Context_ColonizedStarSystem.ColonizedStarSystem.Empire == otherEmpire);
    }
}
