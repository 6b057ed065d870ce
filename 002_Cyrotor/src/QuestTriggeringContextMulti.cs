/*
 * Extends the solo triggering context with a distribution that records whether the participating
 * empires play free-for-all or in teams. The distribution is saved and cloned along with the
 * participants, and the Type property reports Multi.
 */
using Cyrotor.Serialization;
using System.Xml.Serialization;

public class QuestTriggeringContextMulti : QuestTriggeringContextSolo
{
  public class EmpireDistribution : ISerializable
  {
    public enum Type
    {
      FreeForAll,

      Teams,
    }

    public EmpireDistribution()
    {
      DistributionType = Type.FreeForAll;
    }

    public EmpireDistribution(QuestTeam[] teams)
    {
      Teams = teams;
      // A null teams array means free-for-all, and any other array means team play.
      DistributionType = Teams == null ? Type.FreeForAll : Type.Teams;
    }

    [XmlAttribute(AttributeName="Type")]
    public EmpireDistribution.Type DistributionType { get; set; }

    [XmlElement(ElementName="Team",	Type=typeof(QuestTeam))]
    public QuestTeam[] Teams { get; set; }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
      DistributionType = serializer.SerializeAttribute<EmpireDistribution.Type>("DistributionType", DistributionType);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
      Teams = serializer.SerializeElement<QuestTeam>("Teams", Teams);
    }
  }

  public QuestTriggeringContextMulti() : base()
  {
  }

  public QuestTriggeringContextMulti(Empire[] participants, string participantsVarName = null, QuestTeam[] teams = null) : base(participants, participantsVarName)
  {
    Distribution = new EmpireDistribution(teams);
  }

  public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
  {
    base.SerializeElements(serializer, versionProvider);
    // Calls the base first so participant data comes before the distribution. Reading and writing
    // must use this same order.
    this.Distribution = serializer.SerializeElement<QuestTriggeringContextMulti.EmpireDistribution>("Distribution", this.Distribution);
  }

  [XmlElement(ElementName="Distribution", Type=typeof(EmpireDistribution))]
  public EmpireDistribution Distribution { get; set; }

  [XmlIgnore]
  public override QuestTriggeringContextType Type { get { return QuestTriggeringContextType.Multi; } }

  /// <summary>
  /// Each team is cloned into a new QuestTeam, although a cloned team still shares its member
  /// array. The participants array is passed through as it is. With no distribution or no teams,
  /// the copy is free-for-all.
  /// </summary>
  public override object Clone()
  {
    QuestTeam[] teams = null;
    if(Distribution != null && Distribution.Teams != null)
    {
      teams = new QuestTeam[Distribution.Teams.Length];
      for(int i=0; i<teams.Length; i++)
      {
        teams[i] = Distribution.Teams[i].Clone() as QuestTeam;
      }
    }
    return new QuestTriggeringContextMulti(Participants, ParticipantsVarName, teams);
  }
}
