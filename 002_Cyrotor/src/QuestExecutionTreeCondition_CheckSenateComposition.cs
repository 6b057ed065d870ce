/*
 * A quest condition that checks the senate of a major empire: it counts the senators, and it
 * counts the available politics that pass optional filters on name, last election score and number
 * of representatives. Initialize binds Empire, which is required, and binds each optional argument
 * that was deserialized, returning false if any bound argument is invalid. An optional argument
 * left null stays null, and that turns its check off in Execute. Execute fails for an empire
 * governed by the anarchy definition, reads every bound value, and then counts the qualifying
 * politics. It succeeds when that count reaches NumberOfPolitics, or 1 when that argument is
 * absent.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Xml;
using UnityEngine;
using UnityEngine.Assertions;
using StaticString = Cyrotor.StaticString;
using Cyrotor;

public class QuestExecutionTreeCondition_CheckSenateComposition : QuestExecutionTreeCondition
{
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // This attribute is read without a version check, unlike the elements, which are all
        // QuestInputArgument values bound later in Initialize.
        this.InvertPoliticsCheck = serializer.SerializeAttribute<bool>("InvertPoliticsCheck", this.InvertPoliticsCheck);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.NumberOfPolitics = serializer.SerializeElement<QuestInputArgument>("NumberOfPolitics", this.NumberOfPolitics);
        this.NumberOfSenators = serializer.SerializeElement<QuestInputArgument>("NumberOfSenators", this.NumberOfSenators);
        this.Politics = serializer.SerializeElement<QuestInputArgument>("Politics", this.Politics);
        this.MinimumScore = serializer.SerializeElement<QuestInputArgument>("MinimumScore", this.MinimumScore);
        this.MaximumScore = serializer.SerializeElement<QuestInputArgument>("MaximumScore", this.MaximumScore);
        this.NumberOfRepresentatives = serializer.SerializeElement<QuestInputArgument>("NumberOfRepresentatives", this.NumberOfRepresentatives);
    }

    /// <summary>
    /// Inverts the Politics name filter, so matching names are excluded instead of required.
    /// </summary>
    [XmlAttribute(AttributeName = "InvertPoliticsCheck"), DefaultValue(false)]
    public bool InvertPoliticsCheck
    {
        get;
        set;
    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire
    {
        get;
        set;
    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NumberOfPolitics"), DefaultValue(null)]
    public QuestInputArgument NumberOfPolitics
    {
        get;
        set;
    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NumberOfSenators"), DefaultValue(null)]
    public QuestInputArgument NumberOfSenators
    {
        get;
        set;
    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Politics"), DefaultValue(null)]
    public QuestInputArgument Politics
    {
        get;
        set;
    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumScore"), DefaultValue(null)]
    public QuestInputArgument MinimumScore
    {
        get;
        set;
    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaximumScore"), DefaultValue(null)]
    public QuestInputArgument MaximumScore
    {
        get;
        set;
    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NumberOfRepresentatives"), DefaultValue(null)]
    public QuestInputArgument NumberOfRepresentatives
    {
        get;
        set;
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        // Empire is rebound unconditionally, so it must have been deserialized. Its validity is
        // only tested in the final return, after every optional argument has passed.
        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        // Each optional argument follows the same pattern: it is skipped when null, rebound by
        // name when present, and any invalid binding makes Initialize fail at once.
        if (this.NumberOfPolitics != null)
        {
            this.NumberOfPolitics = new QuestInputArgument(this.NumberOfPolitics.VarName, context.RetrieveQuestVariableByName(this.NumberOfPolitics.VarName));
            if (!this.NumberOfPolitics.IsValid)
            {
                return false;
            }
        }
        if (this.NumberOfSenators != null)
        {
            this.NumberOfSenators = new QuestInputArgument(this.NumberOfSenators.VarName, context.RetrieveQuestVariableByName(this.NumberOfSenators.VarName));
            if (!this.NumberOfSenators.IsValid)
            {
                return false;
            }
        }
        if (this.Politics != null)
        {
            this.Politics = new QuestInputArgument(this.Politics.VarName, context.RetrieveQuestVariableByName(this.Politics.VarName));
            if (!this.Politics.IsValid)
            {
                return false;
            }
        }
        if (this.MinimumScore != null)
        {
            this.MinimumScore = new QuestInputArgument(this.MinimumScore.VarName, context.RetrieveQuestVariableByName(this.MinimumScore.VarName));
            if (!this.MinimumScore.IsValid)
            {
                return false;
            }
        }
        if (this.MaximumScore != null)
        {
            this.MaximumScore = new QuestInputArgument(this.MaximumScore.VarName, context.RetrieveQuestVariableByName(this.MaximumScore.VarName));
            if (!this.MaximumScore.IsValid)
            {
                return false;
            }
        }
        if (this.NumberOfRepresentatives != null)
        {
            this.NumberOfRepresentatives = new QuestInputArgument(this.NumberOfRepresentatives.VarName, context.RetrieveQuestVariableByName(this.NumberOfRepresentatives.VarName));
            if (!this.NumberOfRepresentatives.IsValid)
            {
                return false;
            }
        }
        return this.Empire.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        MajorEmpire majorEmpire;
        if (!this.Empire.TryGetValue<MajorEmpire>(out majorEmpire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType().ToString()
            });
            return QuestExecutionState.Failure;
        }
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs = majorEmpire.GetAgency<DepartmentOfDomesticAffairs>();
        Game.AssertNotNull(departmentOfDomesticAffairs);
        // When Senate or Government is null this test is skipped rather than failing. Only an
        // empire whose government definition carries the anarchy name is rejected here.
        if (departmentOfDomesticAffairs.Senate != null && departmentOfDomesticAffairs.Senate.Government != null && departmentOfDomesticAffairs.Senate.Government.Definition.Name == GovernmentDefinition.ReadOnlyAnarchyName)
        {
            return QuestExecutionState.Failure;
        }
        if (this.NumberOfSenators != null)
        {
            // The -1 starting values are only placeholders for the out parameters; when an
            // argument is absent, its comparison below is skipped and the -1 is never used.
            int minimumSenators = -1;
            if (!this.NumberOfSenators.TryGetValue<int>(out minimumSenators))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid NumberOfSenators !", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString()
                });
                return QuestExecutionState.Failure;
            }
            // The senator count is a lower bound: with NumberOfSenators set to 5 and 4 senators,
            // the node fails.
            if (departmentOfDomesticAffairs.Senate.Senators.Count < minimumSenators)
            {
                return QuestExecutionState.Failure;
            }
        }
        string politicsString = null;
        int minimumPolitics = -1;
        int minimumScore = -1;
        int maximumScore = -1;
        int minimumRepresentatives = -1;
        if (this.NumberOfPolitics != null)
        {
            if (!this.NumberOfPolitics.TryGetValue<int>(out minimumPolitics))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid NumberOfPolitics !", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString()
                });
                return QuestExecutionState.Failure;
            }
        }
        else
        {
            // Without NumberOfPolitics, at least one available politics must pass all the filters.
            minimumPolitics = 1;
        }
        // The remaining optional inputs are all read before the loop, so a bad value fails the
        // node even when no politics would have reached that filter.
        if (this.Politics != null && !this.Politics.TryGetValue<string>(out politicsString))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Politics !", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType().ToString()
            });
            return QuestExecutionState.Failure;
        }
        if (this.MinimumScore != null && !this.MinimumScore.TryGetValue<int>(out minimumScore))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumScore !", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType().ToString()
            });
            return QuestExecutionState.Failure;
        }
        if (this.MaximumScore != null && !this.MaximumScore.TryGetValue<int>(out maximumScore))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MaximumScore !", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType().ToString()
            });
            return QuestExecutionState.Failure;
        }
        if (this.NumberOfRepresentatives != null && !this.NumberOfRepresentatives.TryGetValue<int>(out minimumRepresentatives))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid NumberOfRepresentatives !", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType().ToString()
            });
            return QuestExecutionState.Failure;
        }
        int validPoliticsCount = 0;
        // Each available politics must pass every configured filter in turn, and the first filter
        // it fails skips it with continue. Only politics that reach the end of the body are
        // counted.
        for (int i = 0; i < departmentOfDomesticAffairs.Senate.AvailablePolitics.Count; i++)
        {
            PoliticsDefinition politicsDefinition = departmentOfDomesticAffairs.Senate.AvailablePolitics[i];
            if (this.Politics != null)
            {
                // With Politics set to a name X, the normal check counts only the politics named
                // X, while the inverted check counts every politics except X.
                if (this.InvertPoliticsCheck && politicsDefinition.Name == politicsString)
                {
                    continue;
                }
                if (!this.InvertPoliticsCheck && politicsDefinition.Name != politicsString)
                {
                    continue;
                }
            } 
            if (this.MinimumScore != null)
            {
                // The return value of the lookup is ignored, and the score it writes is multiplied
                // by 100 before it is compared with the integer bound. A score of 0.35 becomes 35,
                // which passes a MinimumScore of 30.
                float score = 0f;
                departmentOfDomesticAffairs.Senate.LastElectionSnapshot.TryGetScoreByPolitics(politicsDefinition.Name, out score);
                if (score * 100f < minimumScore)
                {
                    continue;
                }
            }
            if (this.MaximumScore != null)
            {
                float score = 0f;
                departmentOfDomesticAffairs.Senate.LastElectionSnapshot.TryGetScoreByPolitics(politicsDefinition.Name, out score);
                // Both bounds are inclusive. With MinimumScore 30 and MaximumScore 40, a scaled
                // score of exactly 30 or 40 passes, and a score of 41 is skipped.
                if (score * 100f > maximumScore)
                {
                    continue;
                }
            }
            if (this.NumberOfRepresentatives != null)
            {
                // Representatives are tallied per politics by comparing names, and the politics
                // must have at least NumberOfRepresentatives of them; with a minimum of 2 and one
                // matching representative, it is skipped.
                int representativeCount = 0;
                // Representatives are matched against the politics under test.
                foreach (Representative representative in departmentOfDomesticAffairs.Senate.Representatives)
                {
                    if (representative.Politics.Name != politicsDefinition.Name)
                    {
                        continue;
                    }
                    representativeCount++;
                }
                if (representativeCount < minimumRepresentatives)
                {
                    continue;
                }
            }
            validPoliticsCount++;
        }
        // With three available politics of which two pass, a NumberOfPolitics of 2 gives Success
        // and a NumberOfPolitics of 3 gives Failure.
        if (validPoliticsCount < minimumPolitics)
        {
            return QuestExecutionState.Failure;
        }
        return QuestExecutionState.Success;
    }
}
