/*
 * Checks what share of an empire's council owners has a population that backs a named politics at
 * or above a minimum percentage. For each council owner, the active politics scores of its star
 * system populations are weighted by population count. The share for the named politics is floored
 * to a whole percent. Owners that reach the minimum are counted, and the node succeeds once enough
 * of them do; by default that is every council, or MinimumSystemAmount if it is given.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using UnityEngine;

public class QuestExecutionTreeCondition_HasPoliticsScore : QuestExecutionTreeCondition
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PoliticsName")]
    public QuestInputArgument PoliticsName { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumPercentage")]
    public QuestInputArgument MinimumPercentage { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumSystemAmount"), DefaultValue(null)]
    public QuestInputArgument MinimumSystemAmount { get; set; }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.PoliticsName = serializer.SerializeElement<QuestInputArgument>("PoliticsName", this.PoliticsName);
        this.MinimumPercentage = serializer.SerializeElement<QuestInputArgument>("MinimumPercentage", this.MinimumPercentage);
        this.MinimumSystemAmount = serializer.SerializeElement<QuestInputArgument>("MinimumSystemAmount", this.MinimumSystemAmount);
    }

    /// <summary>
    /// Only MinimumSystemAmount is optional; the other three inputs are always rebound, and their
    /// validity decides the result.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        if (this.MinimumSystemAmount != null)
        {
            this.MinimumSystemAmount = new QuestInputArgument(this.MinimumSystemAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumSystemAmount.VarName));
            if (!this.MinimumSystemAmount.IsValid)
            {
                return false;
            }
        }
        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        this.PoliticsName = new QuestInputArgument(this.PoliticsName.VarName, context.RetrieveQuestVariableByName(this.PoliticsName.VarName));
        this.MinimumPercentage = new QuestInputArgument(this.MinimumPercentage.VarName, context.RetrieveQuestVariableByName(this.MinimumPercentage.VarName));

        return (this.Empire.IsValid && this.PoliticsName.IsValid && this.MinimumPercentage.IsValid);
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
    {
        Empire empire;

        if (!this.Empire.TryGetValue<Empire>(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
        }

        int minimumPercentage = 0;
        if (!this.MinimumPercentage.TryGetValue<int>(out minimumPercentage))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum percentage !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
        }

        string polName;
        if (!this.PoliticsName.TryGetValue<string>(out polName))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid politics name !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
        }
        
        // Failed reads are only logged above. The empire and the politics name must be usable
        // here, otherwise the node returns Failure.
        if (empire != null && !string.IsNullOrEmpty(polName))
        {
            StaticString politics = (StaticString)polName;
            DepartmentOfDomesticAffairs departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();   
            if (departmentOfDomesticAffairs != null)
            {
                int valids = 0;
                // By default the target is the agency's CouncilCount, so every council must pass.
                // A readable MinimumSystemAmount replaces it, and an unreadable one keeps the
                // default.
                int requiredCount = departmentOfDomesticAffairs.CouncilCount;

                if (this.MinimumSystemAmount != null)
                {
                    int minSysAmount;
                    if (!this.MinimumSystemAmount.TryGetValue<int>(out minSysAmount))
                    {
                        Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system amount !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
                    }
                    else
                    {
                        requiredCount = minSysAmount;
                    }
                }

                foreach (ICouncilOwner owner in departmentOfDomesticAffairs.CouncilOwners)
                {
                    // Motherships that aren't attached are skipped and don't count toward the
                    // target.
                    Mothership mothership = owner as Mothership;
                    if (mothership != null && !mothership.IsAttached)
                    {
                        continue;
                    }
                    float popScore = 0f;
                    float score = 0f;
                    foreach (Population population in owner.PopulationsByAffinity.Values)
                    {
                        PopulationStarSystem populationStarSystem = population as PopulationStarSystem;
                        for (int i = 0; i < populationStarSystem.ActivePolitics.Count; i++)
                        {
                            PopulationActivePolitics activePolitic = populationStarSystem.ActivePolitics[i];                            
                            // Each politics score is multiplied by the population count. For
                            // example, a population of 4 giving the named politics score 30 and
                            // others 90 adds 120 to the named score and 480 to the total, which
                            // gives a share of 25 percent.
                            float weightedScore = populationStarSystem.ActivePolitics[i].Score * populationStarSystem.Count;
                            if (activePolitic.Politics.Name.Equals(politics))
                            {
                                score += weightedScore;
                            }
                            popScore += weightedScore;
                        }
                    }
                    int percentage = Mathf.FloorToInt((score * 100f) / popScore);
                    if (percentage >= minimumPercentage)
                    {
                        valids++;
                    }
                    // Checked after each owner, so Success is returned as soon as the target is
                    // reached. A target of 0 or less succeeds after the first owner that isn't
                    // skipped. If the loop ends without reaching the target, the node returns
                    // Failure.
                    if (valids >= requiredCount)
                    {
                        return QuestExecutionState.Success;
                    }
                }
            }
        }

        return QuestExecutionState.Failure;
    }
}
