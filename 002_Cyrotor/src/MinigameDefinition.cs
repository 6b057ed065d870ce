/*
 * Abstract datatable entry describing a minigame: its teams, each with a balancing-fleet count
 * formula and a fleet list, and the fleet mission name given to balancing fleets. Subclasses
 * implement StartMinigame to build the matching Minigame. PostDeserialization checks the loaded
 * data and logs errors instead of throwing, so a broken entry still loads.
 */
using System.Xml.Serialization;
using Cyrotor;

[HasInGameEditorDiagnostic]
public abstract class MinigameDefinition : DatatableElement
{
    protected MinigameDefinition()
    {
    }

    [XmlElement("Team")]
    public MinigameDefinition.Team[] Teams { get; set; }

    [XmlIgnore]
    public StaticString FleetMissionName => this.XmlSerializableFleetMissionName;

    [XmlElement("FleetMissionName")]
    public string XmlSerializableFleetMissionName { get; set; }

    public abstract Minigame StartMinigame(GameEntityGUID guid, NodePosition[] nodePositions);

    public override void PostDeserialization()
    {
        base.PostDeserialization();
        // A missing team list is logged, and the fleet mission name check still runs.
        if (this.Teams == null)
        {
            Data.LogError("{0} {1} has an invalid set of teams", new object[]
            {
                base.GetType(),
                this.Name
            });
        }
        else
        {
            for (int i = 0; i < this.Teams.Length; i++)
            {
                this.Teams[i].PostDeserialization();
            }
        }
        if (StaticString.IsNullOrEmpty(this.FleetMissionName))
        {
            Data.LogError("{0} {1} has an invalid FleetMissionName", new object[]
            {
                base.GetType(),
                this.Name
            });
        }
    }

    public class Team
	{
        public Team()
        {
        }

        [XmlIgnore]
        public StaticString Name => this.XmlSerializableName;

        [XmlAttribute("Name")]
        public string XmlSerializableName { get; set; }

        [XmlElement("BalancingFleetCountFormula")]
        public string BalancingFleetCountFormula { get; set; }

        [XmlElement("BalancingFleet")]
        public DroppableFleet[] BalancingFleets { get; set; }

        public void PostDeserialization()
        {
            // The checks are exclusive: with an invalid name the balancing fleets are not checked.
            // Each fleet's own check receives the team name.
            if (StaticString.IsNullOrEmpty(this.Name))
            {
                Data.LogError("A {0} has an invalid name", new object[]
                {
                    base.GetType()
                });
            }
            else if (this.BalancingFleets == null)
            {
                Data.LogError("{0} {1} has an invalid set of balancing fleets", new object[]
                {
                    base.GetType(),
                    this.Name
                });
            }
            else
            {
                for (int i = 0; i < this.BalancingFleets.Length; i++)
                {
                    this.BalancingFleets[i].PostDeserialization(this.Name);
                }
            }
        }
    }
}
