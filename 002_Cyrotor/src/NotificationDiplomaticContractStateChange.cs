/*
 * Turns a diplomatic contract state change event into a notification for the diplomatic
 * interaction window. Bind decides which empire should see it, and a save keeps only the contract
 * GUID, the previous state and the viewing empire's GUID. The contract, the viewing empire and the
 * two GUI empire wrappers are resolved lazily from repository and GUI services, so after loading
 * they are rebuilt from the stored GUIDs on first access. Load subscribes to end-turn client state
 * changes and Unload removes that handler; once a turn finishes, the notification can be dismissed
 * even while the contract is still proposed. Title, description and image follow the contract's
 * proposition method and state.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Diagnostics;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Serialization;

using UnityEngine;

using Debug = UnityEngine.Debug;

public class NotificationDiplomaticContractStateChange : GuiNotification
{
    #region Fields

    /// <summary>
    /// Cache for DiplomaticContract. Only diplomaticContractGUID is serialized, so this is null
    /// after loading until the property getter looks it up.
    /// </summary>
    private DiplomaticContract privateDiplomaticContract;
    private GameEntityGUID diplomaticContractGUID;

    /// <summary>
    /// Serialized as an attribute and used to resolve MyEmpire again after loading. It is set to
    /// GameEntityGUID.Zero when MyEmpire is set to null.
    /// </summary>
    private GameEntityGUID empireGUID;
    private Empire privateEmpire;

    /// <summary>
    /// Wrapper caches, filled on the first read of the matching properties and cleared in Unload.
    /// They are never serialized.
    /// </summary>
    private GuiEmpire privateGuiEmpireWhichProposes;
    private GuiEmpire privateGuiEmpireWhichReceives;

    #endregion

    #region Constructors

    public NotificationDiplomaticContractStateChange()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<DiplomaticInteractionNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);

        // Starts false so that a proposed contract cannot be dismissed until the end-turn handler
        // sees a finished turn.
        CanForceDismiss = false;
    }

    #endregion

    #region Properties

    public bool CanForceDismiss { get; set; }
    /// <summary>
    /// Dismissible once a finished turn forces it, or once the contract has left the Proposed
    /// state. It reads DiplomaticContract, so the contract must be resolvable here.
    /// </summary>
    public override bool IsDismissible { get { return this.CanForceDismiss || (this.DiplomaticContract.State != DiplomaticContractState.Proposed); } }

    public DiplomaticContract DiplomaticContract
    {
        get
        {
            // A failed TryGetValue leaves the cache null, so the next read asks the repository
            // again.
            if (this.privateDiplomaticContract == null)
            {
                IDiplomaticContractRepositoryService diplomaticContractRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IDiplomaticContractRepositoryService>();
                Gui.AssertNotNull(diplomaticContractRepositoryService);
                diplomaticContractRepositoryService.TryGetValue(this.diplomaticContractGUID, out this.privateDiplomaticContract);
            }

            return this.privateDiplomaticContract;
        }

        set
        {
            this.privateDiplomaticContract = value;
            if (this.privateDiplomaticContract != null)
            {
                // Keeps the GUID in step with the contract so that SerializeElements writes the
                // right one. Assigning null leaves the previous GUID in place.
                this.diplomaticContractGUID = this.privateDiplomaticContract.GUID;
            }
        }
    }

    public Cyrotor.StaticString PreviousState { get; private set; }

    public Empire MyEmpire
    {
        get
        {
            // The lookup only runs with a valid GUID. If the service is missing or the entity is
            // not an Empire, null is returned and the next read tries again.
            if (this.privateEmpire == null && this.empireGUID.IsValid)
            {
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                IGameEntity gameEntity;
                if (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue(this.empireGUID, out gameEntity))
                {
                    this.privateEmpire = gameEntity as Empire;
                }
            }
            return this.privateEmpire;
        }

        protected set
        {
            this.privateEmpire = value;
            if (this.privateEmpire != null)
            {
                this.empireGUID = this.privateEmpire.GUID;
            }
            else
            {
                this.empireGUID = GameEntityGUID.Zero;
            }
        }
    }

    public GuiEmpire GuiEmpireWhichProposes
    {
        get
        {
            if (this.privateGuiEmpireWhichProposes == null && this.DiplomaticContract != null)
            {
                // Resolved once from the contract's proposing empire. It stays null while the
                // contract cannot be found.
                this.privateGuiEmpireWhichProposes = Gui.GuiWrapperProviderService.GetGuiEmpire(this.DiplomaticContract.EmpireWhichProposes);
            }
            return this.privateGuiEmpireWhichProposes;
        }
    }

    public GuiEmpire GuiEmpireWhichReceives
    {
        get
        {
            if (this.privateGuiEmpireWhichReceives == null && this.DiplomaticContract != null)
            {
                this.privateGuiEmpireWhichReceives = Gui.GuiWrapperProviderService.GetGuiEmpire(this.DiplomaticContract.EmpireWhichReceives);
            }
            return this.privateGuiEmpireWhichReceives;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Accepts the event only when all of these hold: the base accepts it, it is an
    /// EventDiplomaticContractStateChange, the contract is neither Completed nor in Negotiation, it
    /// has at least one option, every option has at least one term, and the event's empire is the
    /// one that should see this state. The contract, previous state and viewing empire are stored
    /// only after every check passes.
    /// </summary>
    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (base.Bind(gameEvent) == false)
        {
            return false;
        }

        EventDiplomaticContractStateChange eventDiplomaticContractStateChange = gameEvent as EventDiplomaticContractStateChange;
        if (eventDiplomaticContractStateChange == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }

        DiplomaticContract diplomaticContract = eventDiplomaticContractStateChange.DiplomaticContract;

        if (diplomaticContract.State == DiplomaticContractState.Completed || diplomaticContract.State == DiplomaticContractState.Negotiation)
        {
            return false;
        }

        if (diplomaticContract.Options.Count == 0)
        {
            Gui.Log("[GuiDiplomacy] Contract {0} contains no Option", new object[] {diplomaticContract.GUID });
            return false;
        }

        for (int i = 0; i < diplomaticContract.Options.Count; i++)
        {
            if (diplomaticContract.Options[i].Terms.Count == 0)
            {
                Gui.Log("[GuiDiplomacy] Contract {0} contains Option without any Term", new object[] { diplomaticContract.GUID });
                return false;
            }
        }

        // For Negotiation and Ultimatum, a Proposed contract is shown only to the receiving
        // empire, and a Signed or Refused one only to the proposing side. Any other proposition
        // method, such as Declaration, reaches the assignments without an empire check.
        DiplomaticContract.PropositionMethod propositionMethod = diplomaticContract.GetPropositionMethod();

        switch (propositionMethod)
        {
            case DiplomaticContract.PropositionMethod.Negotiation:
                if (diplomaticContract.State == DiplomaticContractState.Proposed && eventDiplomaticContractStateChange.Empire != diplomaticContract.EmpireWhichReceives)
                {
                    return false;
                }

                if ((diplomaticContract.State == DiplomaticContractState.Signed || diplomaticContract.State == DiplomaticContractState.Refused))
                {
                    if  (eventDiplomaticContractStateChange.Empire != diplomaticContract.EmpireWhichProposes)
                    {
                        return false;
                    }
                }
                break;
            case DiplomaticContract.PropositionMethod.Ultimatum:
                if (diplomaticContract.State == DiplomaticContractState.Proposed && eventDiplomaticContractStateChange.Empire != diplomaticContract.EmpireWhichReceives)
                {
                    return false;
                }

                if ((diplomaticContract.State == DiplomaticContractState.Signed || diplomaticContract.State == DiplomaticContractState.Refused))
                {
                    // Ultimatum compares the event empire by index against the initiating empire,
                    // not by reference against the proposing one.
                    if (diplomaticContract.EmpireWhichInitiated.Index != eventDiplomaticContractStateChange.Empire.Index)
                    {
                        return false;
                    }
                }
                break;
        }

        // MyEmpire is assigned last; its setter also stores the empire GUID that
        // SerializeAttributes writes.
        this.DiplomaticContract = diplomaticContract;
        this.PreviousState = eventDiplomaticContractStateChange.PreviousState;
        this.MyEmpire = eventDiplomaticContractStateChange.Empire as Empire;

        return true;
    }

    public override bool Load()
    {
        IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        // Subscribes before base.Load, so a turn-finished change that arrives while the
        // notification is live sets CanForceDismiss.
        endTurnService.GameClientStateChange += IEndTurnService_GameClientStateChange;
        return base.Load();
    }

    public override void Unload()
    {
        base.Unload();
        IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        endTurnService.GameClientStateChange -= IEndTurnService_GameClientStateChange;
        // Clears the empire and GUI wrapper caches so the next read resolves them again from the
        // stored GUIDs. The contract cache is kept.
        this.privateEmpire = null;
        this.privateGuiEmpireWhichProposes = null;
        this.privateGuiEmpireWhichReceives = null;
    }

    /// <summary>
    /// Declarations and Proposed contracts show the proposer's faction image, while Signed, Refused
    /// and Ignored ones show the receiver's. When MyEmpire cannot be resolved, the base image is
    /// used.
    /// </summary>
    public override Texture2D GetImage()
    {
        if (this.MyEmpire != null)
        {
            GuiFaction guiFaction = null;
            DiplomaticContract.PropositionMethod propositionMethod = this.DiplomaticContract.GetPropositionMethod();
            DiplomaticContractState state = this.DiplomaticContract.State;
            switch (propositionMethod)
            {
                case DiplomaticContract.PropositionMethod.Declaration:

                    guiFaction = this.GuiEmpireWhichProposes.GuiFaction;
                    break;

                case DiplomaticContract.PropositionMethod.Negotiation:
                case DiplomaticContract.PropositionMethod.Ultimatum:

                    switch (state)
                    {
                        case DiplomaticContractState.Proposed:

                            guiFaction = this.GuiEmpireWhichProposes.GuiFaction;
                            break;

                        case DiplomaticContractState.Signed:
                        case DiplomaticContractState.Refused:
                        case DiplomaticContractState.Ignored:

                            guiFaction = this.GuiEmpireWhichReceives.GuiFaction;
                            break;
                    }
                    break;
            }

            return guiFaction.GetImage(Gui.ImageSize.Medium);
        }
        return base.GetImage();
    }

    public override string GetTitle()
    {
        // Without a resolved viewing empire the base title is used, because the localized text
        // needs MyEmpire to name the leaders.
        if (this.MyEmpire != null)
        {
            return this.GetLocalizedNotificationText("Title");
        }
        return base.GetTitle();
    }

    public override string GetDescription()
    {
        if (this.MyEmpire != null)
        {
            return this.GetLocalizedNotificationText("Description");
        }
        return base.GetDescription();
    }

    #endregion

    #region Persistency

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Only the GUID is written; DiplomaticContract re-resolves the contract from it on the
        // first read after loading.
        this.diplomaticContractGUID = serializer.SerializeElement<GameEntityGUID>("DiplomaticContractGUID", this.diplomaticContractGUID);
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // PreviousState and the viewing empire's GUID are written as attributes, whereas the
        // contract GUID is an element.
        this.PreviousState = serializer.SerializeAttribute<Cyrotor.StaticString>("PreviousState", this.PreviousState);
        this.empireGUID = serializer.SerializeAttribute<GameEntityGUID>("EmpireGUID", this.empireGUID);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Builds a localization key from the contract kind plus the suffix passed by GetTitle or
    /// GetDescription, and passes the relevant leader name as the argument. For example, a Signed
    /// contract with suffix "Title" gives "%NotificationDiplomaticContractSignedTitle". Gifts are
    /// checked before the proposition method, and an empty string is returned when no method or
    /// state case matches.
    /// </summary>
    private string GetLocalizedNotificationText(string suffix)
    {
        Gui.AssertNotNull(this.MyEmpire);
        Gui.AssertNotNull(this.GuiEmpireWhichProposes);
        Gui.AssertNotNull(this.GuiEmpireWhichReceives);

        if (this.DiplomaticContract.IsGift)
        {
            // When the viewing empire is the gift's receiver, the proposer is named as seen by the
            // receiver. Otherwise the Outward key names the receiver as seen by the proposer.
            if (this.MyEmpire.Index == this.GuiEmpireWhichReceives.Index)
                return Gui.Localize("%NotificationDiplomaticContractGift" + suffix, this.GuiEmpireWhichProposes.GetLeaderName(this.GuiEmpireWhichReceives.Empire, false,true,true,false, "%EmpireYouTitle"));
            else
                return Gui.Localize("%NotificationDiplomaticContractGiftOutward" + suffix, this.GuiEmpireWhichReceives.GetLeaderName(this.GuiEmpireWhichProposes.Empire, false, true, true, false, "%EmpireYouTitle"));
        }

        DiplomaticContract.PropositionMethod propositionMethod = this.DiplomaticContract.GetPropositionMethod();
        DiplomaticContractState state = this.DiplomaticContract.State;
        switch (propositionMethod)
        {
            case DiplomaticContract.PropositionMethod.Declaration:

                // Declarations and proposals name the proposing leader, while the answered states
                // below name the receiving leader, each as seen by MyEmpire.
                return Gui.Localize("%NotificationDiplomaticContractDeclared" + suffix, this.GuiEmpireWhichProposes.GetLeaderName(this.MyEmpire, false, true, true, false, "%EmpireYouTitle"));

            case DiplomaticContract.PropositionMethod.Negotiation:
            case DiplomaticContract.PropositionMethod.Ultimatum:

                switch (state)
                {
                    case DiplomaticContractState.Proposed:

                        return Gui.Localize("%NotificationDiplomaticContractProposed" + suffix, this.GuiEmpireWhichProposes.GetLeaderName(this.MyEmpire, false, true, true, false, "%EmpireYouTitle"));

                    case DiplomaticContractState.Signed:

                        return Gui.Localize("%NotificationDiplomaticContractSigned" + suffix, this.GuiEmpireWhichReceives.GetLeaderName(this.MyEmpire, false, true, true, false, "%EmpireYouTitle"));

                    case DiplomaticContractState.Refused:

                        return Gui.Localize("%NotificationDiplomaticContractRefused" + suffix, this.GuiEmpireWhichReceives.GetLeaderName(this.MyEmpire, false, true, true, false, "%EmpireYouTitle"));

                    case DiplomaticContractState.Ignored:

                        return Gui.Localize("%NotificationDiplomaticContractIgnored" + suffix, this.GuiEmpireWhichReceives.GetLeaderName(this.MyEmpire, false, true, true, false, "%EmpireYouTitle"));
                }
                break;
        }

        return string.Empty;
    }

    #endregion

    #region EventHandlers

    /// <summary>
    /// Only a switch to GameClientState_Turn_Finished matters. The flag is not reset here, so once
    /// set the notification stays dismissible.
    /// </summary>
    private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (e.GameClientStateType == typeof(GameClientState_Turn_Finished))
        {
            this.CanForceDismiss = true;
        }
    }

    #endregion
}
