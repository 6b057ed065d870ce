/*
 * Records which empires take part in a quest and the name of the variable that refers to them.
 * Only their indexes and the variable name are saved. After loading, the Empire objects are looked
 * up again from the running game on first access. Subclasses extend the saving and cloning methods
 * and override Type.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Xml.Serialization;

public class QuestTriggeringContextSolo : ISerializable, ICloneable
{
    public QuestTriggeringContextSolo()
    {
    }

    public QuestTriggeringContextSolo(Empire[] participants, string participantsVarName = null)
    {
        this.Participants = participants;
        this.ParticipantsVarName = participantsVarName;
    }

    [XmlIgnore]
	private Empire[] participants;
    [XmlIgnore]
    public Empire[] Participants 
	{
		get
		{
			// Build the participants array from the indexes if necessary
			if (participants == null && ParticipantIndexes != null)
			{
				IGameService gameService = Services.GetService<IGameService>();
				Game.AssertNotNull(gameService);
				Game game = gameService.Game as Game;
				Game.AssertNotNull(game);
				Game.AssertNotNull(game.Empires);
				participants = new Empire[ParticipantIndexes.Length];
				for (int i = 0; i < ParticipantIndexes.Length; ++i)
				{
					participants[i] = game.Empires[ParticipantIndexes[i]];
				}
			}
			return participants;
		}
		set
		{
			participants = value;
			if (participants == null)
			{
				ParticipantIndexes = null;
			}
			else
			{
				ParticipantIndexes = new int[participants.Length];
				for (int i = 0; i < participants.Length; ++i)
				{
					ParticipantIndexes[i] = participants[i].Index;
				}
			}
		}
	}

    [XmlAttribute(AttributeName = "ParticipantsVarName")]
    public string ParticipantsVarName { get; set; }

    [XmlIgnore]
    private int[] ParticipantIndexes { get; set; }

    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.ParticipantsVarName = serializer.SerializeElement<string>("ParticipantsVarName", this.ParticipantsVarName);
        // Participants is rebuilt from these indexes after loading, so they must still refer to
        // the same positions in game.Empires.
        this.ParticipantIndexes = serializer.SerializeElement<int>("ParticipantIndexes", this.ParticipantIndexes);
    }

    public virtual object Clone()
    {
        // The clone is given the same participants array reference.
        return new QuestTriggeringContextSolo(this.Participants, ParticipantsVarName);
    }

    public virtual QuestTriggeringContextType Type { get {return QuestTriggeringContextType.Solo;} }
}
