/*
 * Diplomatic action whose cost checks can read the current relation trend. Before every cost
 * check, it appends a Trend variable to the interpreter variables; the value comes from the minor
 * empire's foreign affairs department for the major empire. Without a relation context, the costs
 * are reported as unaffordable.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;

[XmlRoot("EmpireDiplomaticActionDynamicCost")]
[XmlType("EmpireDiplomaticActionDynamicCost")]
public class EmpireDiplomaticActionDynamicCostDefinition : EmpireDiplomaticActionDefinition
{
    /// <summary>
    /// Key under which the trend value is exposed to cost interpreter variables.
    /// </summary>
    public static StaticString ReadOnlyTrend = (StaticString)"Trend";

    public KeyValuePair<StaticString, object>[] GetCostInterpreterVariables(MinorEmpire minorEmpire, MajorEmpire majorEmpire, KeyValuePair<StaticString, object>[] interpreterVariables = null)
    {
        // A missing empire returns the input unchanged, null included.
        if (minorEmpire == null || majorEmpire == null)
        {
            return interpreterVariables;
        }
        // Appends rather than replaces: two caller variables become a three-element array with
        // Trend last, and a null input becomes a one-element array. Array.Resize allocates a new
        // array, so the caller's array object is left as it was.
        if (interpreterVariables == null)
        {
            interpreterVariables = new KeyValuePair<StaticString, object>[1];
        }
        else
        {
            Array.Resize(ref interpreterVariables, interpreterVariables.Length + 1);
        }
        DepartmentOfForeignAffairs departmentOfForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
        float trend = departmentOfForeignAffairs.GetMinorRelationTrend(majorEmpire);
        interpreterVariables[interpreterVariables.Length - 1] = new KeyValuePair<StaticString, object>(ReadOnlyTrend, trend);
        return interpreterVariables;
    }

    protected override bool CheckCosts(ICost[] costs, ICostResolutionContext costResolutionContext, EntityActionContext entityActionContext = null, KeyValuePair<StaticString, object>[] interpreterVariables = null)
    {
        EntityActionContext_EmpireWithRelation relationContext = entityActionContext as EntityActionContext_EmpireWithRelation;
        // A context that is not an EntityActionContext_EmpireWithRelation fails the check without
        // consulting the base.
        if (relationContext != null)
        {
            interpreterVariables = GetCostInterpreterVariables(relationContext.MinorEmpire, relationContext.MajorEmpire, interpreterVariables);
            return base.CheckCosts(costs, costResolutionContext, entityActionContext, interpreterVariables);
        }
        return false;
    }
}
