/*
 * Holds a named team of empires for a quest. Only the empires' indexes are saved, and the Empire
 * objects are looked up again from the running game the first time Members is read. Every change
 * to the membership replaces the whole Members array through its setter, which keeps MemberIndexes
 * in step with it.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using StaticString = Cyrotor.StaticString;

public class QuestTeam : ISerializable, ICloneable
{
    public QuestTeam()
    {
    }

    public QuestTeam(StaticString name, Empire[] members, string membersVarName = null)
    {
        Name = name;
        Members = members;
        MembersVarName = membersVarName;
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        Name = serializer.SerializeElement<StaticString>("Name", Name);
        MembersVarName = serializer.SerializeElement<string>("MembersVarName", MembersVarName);
        // Members itself is not saved, so after loading, privateMembers is null and only
        // MemberIndexes is set.
        MemberIndexes = serializer.SerializeElement<int>("MemberIndexes", MemberIndexes);
    }

    [XmlIgnore]
    public StaticString Name { get; private set; }

    [XmlAttribute(AttributeName = "Name")]
    public string XmlSerializableName
    {
        get 
        {
            return Name;
        }
        set
        {
            Name = value;
        }
    }

	[XmlAttribute(AttributeName = "MembersVarName")]
	public string MembersVarName { get; set; }

	private Empire[] privateMembers;
	[XmlIgnore]
	public Empire[] Members 
	{ 
		get
		{
			// The lookup needs a loaded game, because game.Empires is indexed by each saved index.
			// For example, indexes {2, 0} give the empires at positions 2 and 0. The result is
			// cached until Members is set again.
			if (privateMembers == null && MemberIndexes != null)
			{
				IGameService gameService = Services.GetService<IGameService>();
				Game.AssertNotNull(gameService);
				Game game = gameService.Game as Game;
				Game.AssertNotNull(game);
				Game.AssertNotNull(game.Empires);
				privateMembers = new Empire[MemberIndexes.Length];
				for (int i = 0; i < MemberIndexes.Length; ++i)
				{
					privateMembers[i] = game.Empires[MemberIndexes[i]];
				}
			}
			return privateMembers;
		}
		// Setting null clears the indexes, and any other array rebuilds them from each empire's
		// Index.
		set
		{
			privateMembers = value;
			if (privateMembers == null)
			{
				MemberIndexes = null;
			}
			else
			{
				MemberIndexes = new int[privateMembers.Length];
				for (int i = 0; i < privateMembers.Length; ++i)
				{
					MemberIndexes[i] = privateMembers[i].Index;
				}
			}
		}
	}

    [XmlIgnore]
    public int[] MemberIndexes { get; private set; }

    public bool ContainsEmpire(int empireIndex)
    {
        if (Members == null)
        {
            return false;
        }
        for (int i = 0; i < Members.Length; i++)
        {
            if (Members[i].Index == empireIndex)
            {
                return true;
            }
        }
        return false;
    }

    public void Clear()
    {
        // Leaves an empty, non-null member list, so ContainsEmpire returns false without taking
        // its null branch.
        this.Members = new Empire[0];
    }

    public object Clone()
    {
		// The clone is given the same Members array reference. This is harmless in this class
		// because it never edits an array in place and always assigns a new one.
		return new QuestTeam(Name, Members, MembersVarName);
    }

    public void AddMemberToTeam(Empire empire)
    {
        if (Members == null)
        {
            Members = new Empire[] { empire };
        }
        else
        {
            // Equality here is by reference. A duplicate is logged and the team is left unchanged.
            if (Array.Exists<Empire>(Members, (member => member == empire)))
            {
                Quest.LogError("[Quests] Cannot add Empire {0} to Team {1}, it already is in it", empire, Name);
            }
            else
            {
                Empire[] newMembers = new Empire[Members.Length + 1];
                Members.CopyTo(newMembers, 0);
                newMembers[Members.Length] = empire;
                Members = newMembers;
            }
        }
    }

    public void RemoveEliminatedEmpires()
    {
        if (Members != null)
        {
            List<Empire> notEliminated = new List<Empire>();
            for (int i = 0; i < this.Members.Length; i++)
            {
                Empire empire = this.Members[i];
                if (!empire.HasBeenEliminated)
                {
                    notEliminated.Add(empire);
                }
            }
            // Builds and assigns a new array, so the indexes are recomputed and any clone sharing
            // the old array is not affected.
            this.Members = notEliminated.ToArray();
        }
    }
}
