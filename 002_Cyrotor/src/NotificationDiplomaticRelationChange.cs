/*
 * Builds a notification for a change in diplomatic relation state between the player's empire and
 * another one, shown in the relation change window. Bind drops events that should stay silent,
 * then records the other and initiating empires, the old and new state names, and the members of
 * both sides' alliances. Objects are held in caches but persisted as indices and names, so after
 * loading the getters rebuild empires and GUI wrappers from Game.Empires. The title names the
 * other side's alliance when it has two or more members, and otherwise the other empire's leader
 * and faction.
 */
using System;
using System.Collections.Generic;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Serialization;
using Cyrotor.Serialization;

/// <summary>
/// Version 1 adds the initiator index and version 2 adds the alliance name; SerializeElements reads
/// each one only at or above its version.
/// </summary>
[SerializationVersion(2)]
public class NotificationDiplomaticRelationChange : GuiNotification
{
    #region Fields

    private Empire privateOtherEmpire;
    private int otherEmpireIndex;

    private Empire privateInitiatorEmpire;
    private int initiatorEmpireIndex;

    /// <summary>
    /// Built lazily from OtherEmpire's faction name and not serialized.
    /// </summary>
    private GuiFaction privateGuiFaction;

    private string privatePreviousStateName;
    private string privateNewStateName;

    /// <summary>
    /// Each GUI empire list is paired with an index list. The setter fills the indices, and after
    /// loading the getter rebuilds the list from them.
    /// </summary>
    private List<GuiEmpire> privateMyAllianceGuiEmpires;
    private List<int> myAllianceEmpireIndices;

    private List<GuiEmpire> privateTheirAllianceGuiEmpires;
    private List<int> theirAllianceEmpireIndices;

    #endregion

    #region Constructors

    public NotificationDiplomaticRelationChange()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<DiplomaticRelationChangeNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }
    #endregion

    #region Properties
    public GuiFaction GuiFaction
    {
        get
        {
            if (this.privateGuiFaction == null)
            {
                // Requires OtherEmpire to resolve, which after loading means otherEmpireIndex must
                // be valid.
                privateGuiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(this.OtherEmpire.Faction.Name, false);
            }
            return privateGuiFaction;
        }
        set
        {
            this.privateGuiFaction = value;
        }
    }
    public Empire OtherEmpire
    {
        get
        {
            if (this.privateOtherEmpire == null)
            {
                Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
                Game game = gameService.Game as Game;
                this.privateOtherEmpire = game.Empires[this.otherEmpireIndex];
            }
            return this.privateOtherEmpire;
        }
        private set
        {
            this.privateOtherEmpire = value;
            if (value != null)
            {
                this.otherEmpireIndex = value.Index;
            }
        }
    }

    public Empire InitiatorEmpire
    {
        get
        {
            if (this.privateInitiatorEmpire == null)
            {
                Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
                Game game = gameService.Game as Game;
                this.privateInitiatorEmpire = game.Empires[this.initiatorEmpireIndex];
            }
            return this.privateInitiatorEmpire;
        }
        private set
        {
            this.privateInitiatorEmpire = value;
            if (value != null)
            {
                this.initiatorEmpireIndex = value.Index;
            }
        }
    }

    public List<GuiEmpire> MyAllianceGuiEmpires
    {
        get
        {
            if (this.privateMyAllianceGuiEmpires == null)
            {
                Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
                Game game = gameService.Game as Game;

                // Rebuilds one wrapper per stored index, in stored order; an empty index list
                // gives an empty list.
                privateMyAllianceGuiEmpires = new List<GuiEmpire>();
                for (int index = 0; index < myAllianceEmpireIndices.Count; index++)
                {
                    privateMyAllianceGuiEmpires.Add(Gui.GuiWrapperProviderService.GetGuiEmpire(game.Empires[myAllianceEmpireIndices[index]]));
                }
            }
            return this.privateMyAllianceGuiEmpires;
        }
        private set
        {
            this.privateMyAllianceGuiEmpires = value;
            if (value != null)
            {
                // Every non-null assignment replaces the index list with a new one, copying each
                // wrapper's Index in order.
                myAllianceEmpireIndices = new List<int>();
                for (int i = 0; i < this.privateMyAllianceGuiEmpires.Count; i++)
                {
                    this.myAllianceEmpireIndices.Add(this.privateMyAllianceGuiEmpires[i].Index);
                }
            }
        }
    }

    public List<GuiEmpire> TheirAllianceGuiEmpires
    {
        get
        {
            if (this.privateTheirAllianceGuiEmpires == null)
            {
                Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
                Game game = gameService.Game as Game;

                privateTheirAllianceGuiEmpires = new List<GuiEmpire>();
                for (int index = 0; index < theirAllianceEmpireIndices.Count; index++)
                {
                    privateTheirAllianceGuiEmpires.Add(Gui.GuiWrapperProviderService.GetGuiEmpire(game.Empires[theirAllianceEmpireIndices[index]]));
                }
            }
            return this.privateTheirAllianceGuiEmpires;
        }
        private set
        {
            this.privateTheirAllianceGuiEmpires = value;
            if (value != null)
            {
                theirAllianceEmpireIndices = new List<int>();
                for (int i = 0; i < this.privateTheirAllianceGuiEmpires.Count; i++)
                {
                    this.theirAllianceEmpireIndices.Add(this.privateTheirAllianceGuiEmpires[i].Index);
                }
            }
        }
    }

    public string TheirAllianceName { get; private set; }

    public string PreviousStateName
    {
        get { return this.privatePreviousStateName; }
        private set { this.privatePreviousStateName = value; }
    }

    public string NewStateName
    {
        get { return this.privateNewStateName; }
        private set { this.privateNewStateName = value; }
    }
    #endregion

    #region Methods

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (base.Bind(gameEvent) == false)
        {
            return false;
        }

        EventDiplomaticRelationChange eventDiplomaticRelationChange = gameEvent as EventDiplomaticRelationChange;
        if (eventDiplomaticRelationChange == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }

        // Events flagged not to notify the GUI are dropped before any state is recorded.
        if (eventDiplomaticRelationChange.NotifyGUI == false)
        {
            return false;
        }

        // For minor empires, first contact from Unknown and changes to Dead or Integrated produce
        // no notification.
        if (eventDiplomaticRelationChange.OtherEmpire is MinorEmpire)
        {
            if (eventDiplomaticRelationChange.PreviousStateName == DiplomaticRelationState.Names.Minor.Unknown ||
                eventDiplomaticRelationChange.NewStateName == DiplomaticRelationState.Names.Minor.Dead ||
                eventDiplomaticRelationChange.NewStateName == DiplomaticRelationState.Names.Minor.Integrated)
                return false;
        }

        this.OtherEmpire = eventDiplomaticRelationChange.OtherEmpire;
        this.PreviousStateName = eventDiplomaticRelationChange.PreviousStateName;
        this.NewStateName = eventDiplomaticRelationChange.NewStateName;

        // Both sides get empty lists unless the empire belongs to an alliance of at least two
        // members, which GetTitle relies on.
        this.MyAllianceGuiEmpires = GetGuiEmpiresOfAlliance(eventDiplomaticRelationChange.Empire as Empire);
        this.TheirAllianceGuiEmpires = GetGuiEmpiresOfAlliance(eventDiplomaticRelationChange.OtherEmpire);

        IAllianceRepositoryService allianceService = Services.GetService<IAllianceRepositoryService>();
        // Uses this.OtherEmpire, so it must be assigned above. TheirAllianceName stays unset when
        // no alliance is found.
        Alliance theirAlliance = allianceService.FindAllianceOf(this.OtherEmpire);

        if (theirAlliance != null)
        {
            this.TheirAllianceName = theirAlliance.LocalizedName;
        }

        this.InitiatorEmpire = eventDiplomaticRelationChange.InitiatorEmpire;

        return true;
    }

    public override string GetTitle()
    {
        string enemyEmpireString = string.Empty;
        // With two or more allies, the highlighted alliance name replaces the single empire's
        // leader and faction. The base title is the localization key and this string is its
        // argument.
        if (this.TheirAllianceGuiEmpires.Count >= 2)
        {
            enemyEmpireString = Gui.HighlightText(this.TheirAllianceName);
        }
        else
        {
            GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.OtherEmpire);

            enemyEmpireString = guiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, false, true);
        }

        return Gui.Localize(base.GetTitle(), enemyEmpireString);
    }

    public override string GetDescription()
    {
        // The key comes from the new state name; for example, a state named X gives
        // "%XDescription".
        return Gui.Localize("%" + this.NewStateName + "Description");
    }

    #endregion

    #region Persistency

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        otherEmpireIndex = serializer.SerializeElement<int>("OtherEmpireIndex", this.otherEmpireIndex);
        privatePreviousStateName = serializer.SerializeElement<string>("PreviousStateName", this.privatePreviousStateName);
        privateNewStateName = serializer.SerializeElement<string>("NewStateName", this.privateNewStateName);
        myAllianceEmpireIndices = serializer.SerializeElement<int>("MyAllianceEmpireIndices", this.myAllianceEmpireIndices);
        theirAllianceEmpireIndices = serializer.SerializeElement<int>("TheirAllianceEmpireIndices", this.theirAllianceEmpireIndices);

        // Older saves skip these reads, so for them initiatorEmpireIndex keeps its default of 0
        // and TheirAllianceName stays null.
        if (versionProvider.GetVersionNumber() >= 1)
        {
            initiatorEmpireIndex = serializer.SerializeElement<int>("InitiatorEmpireIndex", this.initiatorEmpireIndex);
        }

        if (versionProvider.GetVersionNumber() >= 2)
        {
            TheirAllianceName = serializer.SerializeElement<string>("TheirAllianceName", this.TheirAllianceName);
        }
    }

    /// <summary>
    /// Returns a new list of GUI wrappers for every member of the empire's alliance. The list is
    /// empty when the empire has no alliance or the alliance has fewer than two members.
    /// </summary>
    private List<GuiEmpire> GetGuiEmpiresOfAlliance(Empire empire)
    {
        IAllianceRepositoryService allianceService = Services.GetService<IAllianceRepositoryService>();
        Alliance alliance = allianceService.FindAllianceOf(empire);
        List<GuiEmpire> GuiAllianceEmpires = new List<GuiEmpire>();

        if (alliance != null && alliance.EmpireCount >= 2)
        {
            foreach (AllianceEmpire allianceEmpire in alliance)
            {
                GuiAllianceEmpires.Add(Gui.GuiWrapperProviderService.GetGuiEmpire(allianceEmpire.Empire));
            }
        }

        return GuiAllianceEmpires;
    }
    #endregion
}
