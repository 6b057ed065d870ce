/*
 * Quest node evaluated on each EventBeginTurn that succeeds once some minor empire's diplomatic
 * relation with a given major empire meets optional filters on relation state and relation points.
 * The major empire input is always resolved, while the minor empire, state, minimum and maximum
 * inputs are rebound in Initialize only when present. Execute checks either the single minor
 * empire from the input or all minor empires in the current game, reading each one's
 * MinorDiplomaticRelation toward the major empire. It returns Success at the first one that passes
 * every given filter and otherwise stays Running until a later turn.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
public class QuestExecutionTreeDecorator_MinorFactionRelation : QuestExecutionTreeDecorator<EventBeginTurn>
{
    /// <summary>
    /// The empire whose relations are tested; it is written as Input_PlayerEmpire in XML and as
    /// CurrentEmpire by SerializeElements, and unlike the other inputs here Initialize always
    /// resolves it.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PlayerEmpire")]
    public QuestInputArgument MajorEmpire
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinorEmpire")]
    [DefaultValue(null)]
    public QuestInputArgument MinorEmpire
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaximumRelationPoints")]
    [DefaultValue(null)]
    public QuestInputArgument MaximumRelationPoints
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumRelationPoints")]
    [DefaultValue(null)]
    public QuestInputArgument MinimumRelationPoints
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RelationState")]
    [DefaultValue(null)]
    public QuestInputArgument RelationState
    {
        get;
        set;
    }
    public QuestExecutionTreeDecorator_MinorFactionRelation()
    {
    }
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // On read, any stored filter is replaced, so a loaded node always ends up with
        // QuestInitiatorFilter.AllEmpires whatever the data held; writing leaves the property
        // untouched.
        if (serializer.Mode == Serializer.SerializationMode.Read && this.QuestInitiatorFilter != QuestInitiatorFilter.AllEmpires)
        {
            this.QuestInitiatorFilter = QuestInitiatorFilter.AllEmpires;
        }
    }
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Element names differ from the XML names on the properties: MajorEmpire is stored as
        // CurrentEmpire and MinorEmpire as OtherEmpire.
        this.MajorEmpire = serializer.SerializeElement<QuestInputArgument>("CurrentEmpire", this.MajorEmpire);
        this.MinorEmpire = serializer.SerializeElement<QuestInputArgument>("OtherEmpire", this.MinorEmpire);
        MaximumRelationPoints = serializer.SerializeElement("MaximumRelationPoints", MaximumRelationPoints);
        MinimumRelationPoints = serializer.SerializeElement("MinimumRelationPoints", MinimumRelationPoints);
        RelationState = serializer.SerializeElement("RelationState", RelationState);
    }
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (MaximumRelationPoints != null)
        {
            MaximumRelationPoints = new QuestInputArgument(MaximumRelationPoints.VarName, context.RetrieveQuestVariableByName(MaximumRelationPoints.VarName));
            if (!MaximumRelationPoints.IsValid)
            {
                return false;
            }
        }
        if (MinimumRelationPoints != null)
        {
            MinimumRelationPoints = new QuestInputArgument(MinimumRelationPoints.VarName, context.RetrieveQuestVariableByName(MinimumRelationPoints.VarName));
            if (!MinimumRelationPoints.IsValid)
            {
                return false;
            }
        }
        if (RelationState != null)
        {
            RelationState = new QuestInputArgument(RelationState.VarName, context.RetrieveQuestVariableByName(RelationState.VarName));
            if (!RelationState.IsValid)
            {
                return false;
            }
        }
        if (this.MinorEmpire != null)
        {
            this.MinorEmpire = new QuestInputArgument(this.MinorEmpire.VarName, context.RetrieveQuestVariableByName(this.MinorEmpire.VarName));
            if (!this.MinorEmpire.IsValid)
            {
                return false;
            }
        }
        // The major empire is resolved last and unconditionally, and its validity becomes the
        // final result of Initialize.
        this.MajorEmpire = new QuestInputArgument(this.MajorEmpire.VarName, context.RetrieveQuestVariableByName(this.MajorEmpire.VarName));
        return this.MajorEmpire.IsValid;
    }
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventBeginTurn e)
    {
        MajorEmpire majorEmpire = null;
        Empire[] minorEmpires = null;
        Game.AssertNotNull(MajorEmpire);
        if (!MajorEmpire.TryGetValue<MajorEmpire>(out majorEmpire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid current empire !", new object[]
            {
            context.QuestDefinition.Name,
            GetType().ToString()
            });
            return QuestExecutionState.Running;
        }
        // With a MinorEmpire input, a one-element array holds just that empire, so the loop below
        // treats both cases alike.
        if (this.MinorEmpire != null)
        {
            minorEmpires = new Empire[1];
            if (!this.MinorEmpire.TryGetValue<Empire>(out minorEmpires[0]))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid other empire !", new object[]
                {
            context.QuestDefinition.Name,
            GetType().ToString()
                });
                return QuestExecutionState.Running;
            }
        }
        else
        {
            // Without one, every minor empire in the running game is gathered through the game
            // service and tested in turn.
            IGameService gameService = Services.GetService<IGameService>();
            Game.AssertNotNull(gameService);
            Game game = gameService.Game as Game;
            Game.AssertNotNull(game);
            minorEmpires = game.EnumerableMinorEmpires.ToArray<MinorEmpire>();
        }
        for (int i = 0; i < minorEmpires.Length; i++)
        {
            Empire empire = minorEmpires[i];
            DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
            // The relation is read from the minor empire's foreign affairs department toward the
            // major empire and cast to MinorDiplomaticRelation.
            MinorDiplomaticRelation relation = departmentOfForeignAffairs.GetDiplomaticRelation(majorEmpire) as MinorDiplomaticRelation;
            Game.AssertNotNull(relation);
            float relationPoints = relation.RelationPoints;
            // Filters run in the order state, minimum, maximum; failing any one skips to the next
            // minor empire with continue.
            if (RelationState != null)
            {
                string relationState = null;
                if (!RelationState.TryGetValue<string>(out relationState))
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target relation state type !", new object[]
                    {
                    context.QuestDefinition.Name,
                    GetType().ToString()
                    });
                }
                // The state filter compares the input string with the name of the relation's
                // current state.
                if (!relationState.Equals((string)relation.State.Name))
                {
                    continue;
                }
            }
            if (MinimumRelationPoints != null)
            {
                int minimumPoints = 0;
                if (!MinimumRelationPoints.TryGetValue<int>(out minimumPoints))
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum points type !", new object[]
                    {
                    context.QuestDefinition.Name,
                    GetType().ToString()
                    });
                }
                // Both bounds are inclusive: with minimum 10 and maximum 50, relations of 10 or 50
                // points pass, while 9.5 or 50.5 move on to the next empire. Points are float and
                // the bounds are int, so each comparison is done in float.
                if (minimumPoints > relationPoints)
                {
                    continue;
                }
            }
            if (MaximumRelationPoints != null)
            {
                int maximumPoints = 0;
                if (!MaximumRelationPoints.TryGetValue<int>(out maximumPoints))
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid maximum points type !", new object[]
                    {
                        context.QuestDefinition.Name,
                        GetType().ToString()
                    });
                }
                // Upper bound, checked only after the state and minimum filters have passed.
                if (maximumPoints < relationPoints)
                {
                    continue;
                }
            }
            // The first minor empire to pass every given filter ends the search with Success; with
            // no filters, the first minor empire examined is enough.
            return QuestExecutionState.Success;
        }
        // No candidate matched, or there were no minor empires to test, so the check runs again
        // next turn.
        return QuestExecutionState.Running;
    }
}
