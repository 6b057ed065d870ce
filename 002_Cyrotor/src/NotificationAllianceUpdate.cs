/*
 * Builds one notification for five kinds of alliance change: creation, destruction, a member
 * joining, a member leaving and a rename. Bind detects the kind from the event type and records
 * the alliance name. For joins and leaves it also records the empire involved. It drops the
 * notification when the receiving empire made the change itself or knows none of the alliance's
 * members. Empires are saved as indices and turned back into GuiEmpire wrappers on first access,
 * so the wrapper fields and index fields must change together through the property setters.
 * GetImage and GetDescription branch on the stored update kind.
 */
using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NotificationAllianceUpdate : GuiNotification
{
    /// <summary>
    /// Saved as an int, so the numeric order of these members must stay as it is for existing saves
    /// to load.
    /// </summary>
    public enum UpdateTypes
    {
        Unknown = 0,    // Unknown update type
        Create,         // Alliance created
        Destroy,        // Alliance destroyed
        Join,           // Empire joined
        Leave,          // Empire left
        Rename,         // Alliance renamed
    };

    /// <summary>
    /// Cache of wrappers; allianceEmpireIndices is what gets saved, and this list is rebuilt from
    /// it when needed.
    /// </summary>
    private List<GuiEmpire> privateAllianceGuiEmpires;
    private List<int> allianceEmpireIndices;

    /// <summary>
    /// Cache of the joining or leaving empire; focusedEmpireIndex is the saved form.
    /// </summary>
    private GuiEmpire privateFocusedGuiEmpire;
    private int focusedEmpireIndex;

    public UpdateTypes UpdateType { get; private set; }

    public List<GuiEmpire> AllianceGuiEmpires
    {
        get
        {
            // After a load only the indices are known, so the wrappers are rebuilt from the game's
            // empire list the first time the property is read.
            if (this.privateAllianceGuiEmpires == null)
            {
                IGameService gameService = Services.GetService<IGameService>();
                Game game = gameService.Game as Game;

                this.privateAllianceGuiEmpires = new List<GuiEmpire>();
                for (int i = 0; i < this.allianceEmpireIndices.Count; i++)
                    this.privateAllianceGuiEmpires.Add(Gui.GuiWrapperProviderService.GetGuiEmpire(game.Empires[this.allianceEmpireIndices[i]]));
            }
            return this.privateAllianceGuiEmpires;
        }
        // Setting a list also rewrites the index list. Setting null clears only the cached
        // wrappers and leaves the indices as they were.
        private set
        {
            this.privateAllianceGuiEmpires = value;
            if (value != null)
            {
                this.allianceEmpireIndices = new List<int>();
                for (int i = 0; i < this.privateAllianceGuiEmpires.Count; i++)
                    this.allianceEmpireIndices.Add(this.privateAllianceGuiEmpires[i].Index);
            }
        }
    }

    public GuiEmpire FocusedGuiEmpire
    {
        get
        {
            // Rebuilt lazily from focusedEmpireIndex; with the index at its default of 0, this
            // resolves to the game's first empire.
            if (this.privateFocusedGuiEmpire == null)
            {
                IGameService gameService = Services.GetService<IGameService>();
                Game game = gameService.Game as Game;
                this.privateFocusedGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(game.Empires[this.focusedEmpireIndex]);
            }
            return this.privateFocusedGuiEmpire;
        }
        private set
        {
            this.privateFocusedGuiEmpire = value;
            if (value != null)
                this.focusedEmpireIndex = value.Index;
        }
    }

    public string AllianceName { get; private set; }

    public string OldAllianceName { get; private set; }

    public NotificationAllianceUpdate()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<AllianceUpdateNotificationWindow>(true);
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
            return false;

        // lookingPlayer is the empire the event is addressed to. Every accepted branch sets it,
        // and the unknown branch returns before it is read.
        Alliance alliance = null;
        Empire lookingPlayer;
        if (gameEvent is EventAllianceCreated)
        {
            EventAllianceCreated eventAllianceCreated = gameEvent as EventAllianceCreated;
            lookingPlayer = (Empire)eventAllianceCreated.Empire;
            this.UpdateType = UpdateTypes.Create;
            alliance = eventAllianceCreated.Alliance;
        }
        else if (gameEvent is EventAllianceDestroyed)
        {
            EventAllianceDestroyed eventAllianceDestroyed = gameEvent as EventAllianceDestroyed;
            lookingPlayer = (Empire)eventAllianceDestroyed.Empire;
            this.UpdateType = UpdateTypes.Destroy;
            alliance = eventAllianceDestroyed.Alliance;
        }
        else if (gameEvent is EventEmpireJoinedAlliance)
        {
            EventEmpireJoinedAlliance eventEmpireJoinedAlliance = gameEvent as EventEmpireJoinedAlliance;
            lookingPlayer = (Empire)eventEmpireJoinedAlliance.Empire;
            // A join done by the receiving empire itself produces no notification.
            if (eventEmpireJoinedAlliance.AllianceEmpire.Empire.Index == eventEmpireJoinedAlliance.Empire.Index)
                return false;
            this.UpdateType = UpdateTypes.Join;
            this.FocusedGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(eventEmpireJoinedAlliance.AllianceEmpire.Empire);
            alliance = eventEmpireJoinedAlliance.Alliance;
        }
        else if (gameEvent is EventLeaveAlliance)
        {
            EventLeaveAlliance eventLeaveAlliance = gameEvent as EventLeaveAlliance;
            lookingPlayer = (Empire)eventLeaveAlliance.Empire;
            // Likewise, the empire that left gets no notification about its own departure.
            if (eventLeaveAlliance.LeavingEmpire.Index == eventLeaveAlliance.Empire.Index)
                return false;
            this.UpdateType = UpdateTypes.Leave;
            this.FocusedGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(eventLeaveAlliance.LeavingEmpire);
            alliance = eventLeaveAlliance.Alliance;
        }
        else if (gameEvent is EventAllianceRenamed)
        {
            EventAllianceRenamed eventAllianceRenamed = gameEvent as EventAllianceRenamed;
            lookingPlayer = (Empire)eventAllianceRenamed.Empire;
            this.UpdateType = UpdateTypes.Rename;
            this.OldAllianceName = eventAllianceRenamed.OldAllianceName;
            alliance = eventAllianceRenamed.Alliance;
        }
        else
        {
            this.UpdateType = UpdateTypes.Unknown;
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }

        // Every branch that reaches this point has set alliance from its event.
        this.AllianceName = alliance.LocalizedName;

        var knowledgeFound = false;
        var allianceGuiEmpires = new List<GuiEmpire>();
        // Every member is wrapped, but each known-by check runs only until the first member known
        // to the receiving empire is found. For example, with members 2 and 5 where only 5 is
        // known, the flag becomes true on the second member.
        foreach (AllianceEmpire allianceEmpire in alliance)
        {
            var allianceGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(allianceEmpire.Empire);
            allianceGuiEmpires.Add(allianceGuiEmpire);
            if (!knowledgeFound && GuiEmpire.IsKnownByLookingPlayer(allianceGuiEmpire.Empire, lookingPlayer))
                knowledgeFound = true;
        }

        // An alliance made up entirely of unknown empires is not reported, so nothing about unmet
        // empires reaches the player.
        if (!knowledgeFound)
            return false;

        // Assigned only after the knowledge check passes, so a rejected event leaves the saved
        // indices untouched.
        this.AllianceGuiEmpires = allianceGuiEmpires;

        return true;
    }

    /// <summary>
    /// Clears the name and wrapper caches before the base unbinds.
    /// </summary>
    public override void Unbind()
    {
        this.AllianceName = string.Empty;
        this.FocusedGuiEmpire = null;
        this.AllianceGuiEmpires = null;
        base.Unbind();
    }

    public override Texture2D GetImage()
    {
        // Events that bring empires together use the inward image, and events that split them use
        // the outward one. An unknown kind falls back to a plain white texture.
        switch (this.UpdateType)
        {
            case UpdateTypes.Create:
            case UpdateTypes.Join:
            case UpdateTypes.Rename:
                return Gui.GetTexture("NotificationAllianceUpdateInward", Gui.ImageSize.Large);
            case UpdateTypes.Destroy:
            case UpdateTypes.Leave:
                return Gui.GetTexture("NotificationAllianceUpdateOutward", Gui.ImageSize.Large);
            default:
            case UpdateTypes.Unknown:
                return Texture2D.whiteTexture;
        }
    }

    public override string GetTitle()
    {
        return Gui.Localize(base.GetTitle(), this.AllianceName);
    }

    /// <summary>
    /// Each kind uses its own localization key. Join and leave insert the focused empire's leader
    /// name, shown with the "%EmpireYouTitle" text when it is the player. Rename inserts both the
    /// old and the new name.
    /// </summary>
    public override string GetDescription()
    {
        switch (this.UpdateType)
        {
            case UpdateTypes.Create:
                return Gui.Localize("%NotificationAllianceUpdateCreateDescription", this.AllianceName);
            case UpdateTypes.Destroy:
                return Gui.Localize("%NotificationAllianceUpdateDestroyDescription", this.AllianceName);
            case UpdateTypes.Join:
                Gui.AssertNotNull(this.FocusedGuiEmpire);
                return Gui.Localize("%NotificationAllianceUpdateJoinDescription", this.FocusedGuiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"), this.AllianceName);
            case UpdateTypes.Leave:
                return Gui.Localize("%NotificationAllianceUpdateLeaveDescription", this.FocusedGuiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"), this.AllianceName);
            case UpdateTypes.Rename:
                return Gui.Localize("%NotificationAllianceUpdateRenameDescription", this.OldAllianceName, this.AllianceName);
            default:
            case UpdateTypes.Unknown:
                return "MissingDescription";
        }
    }

    /// <summary>
    /// Saves kind, indices and name but not the wrappers. The wrappers come back through the lazy
    /// getters after loading.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.UpdateType = (UpdateTypes)serializer.SerializeElement<int>("UpdateType", (int)this.UpdateType);
        this.focusedEmpireIndex = serializer.SerializeElement<int>("FocusedEmpireIndex", this.focusedEmpireIndex);
        this.allianceEmpireIndices = serializer.SerializeElement<int>("AllianceEmpireIndices", this.allianceEmpireIndices);
        this.AllianceName = serializer.SerializeElement<string>("AllianceName", this.AllianceName);
    }
}
