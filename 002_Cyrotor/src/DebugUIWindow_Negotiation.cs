/*
 * Provides a draggable debug window for driving diplomacy from the player empire with
 * immediate-mode GUI calls that are rebuilt every frame. On the negotiation tab the player picks
 * another major empire. The contract repository then builds a negotiation contract stub and
 * reports it through OnNegotiationContractReady, which makes it the current contract. The window
 * lists the terms each side could add, taken from the foreign affairs database, and the terms
 * already in the contract. Other tabs list contracts the player received, contracts that reached
 * an outcome, and diplomatic pressure toward each rival. Every change is posted as an order
 * through a player controller's client instead of editing the contract directly, and rendering
 * relies on the services that BuildContext resolves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class DebugUIWindow_Negotiation : DebugUIWindow_Draggable
{
    /// <summary>
    /// Technology key checked and unlocked by the first button in RenderTechnologies.
    /// </summary>
    static readonly StaticString TechnologyDefinitionEmpireDevelopment5 = new StaticString("TechnologyDefinitionEmpireDevelopment5");

    /// <summary>
    /// Technology key checked and unlocked by the second button in RenderTechnologies.
    /// </summary>
    static readonly StaticString TechnologyDefinitionEmpireDevelopment12 = new StaticString("TechnologyDefinitionEmpireDevelopment12");

    static class Helper
    {
        /// <summary>
        /// Builds a short label by trying casts in a fixed order and returning on the first match.
        /// Order matters: the demand types are tested before the plain exchange types, so a demand
        /// gets the "[D]" prefix even if it also passes the later exchange cast. Anything unmatched
        /// falls through to the term definition's name.
        /// </summary>
        public static string FormatDiplomaticTermName(DiplomaticTerm term)
        {
            // Demands
            {
                var cast = term as DiplomaticTermResourceExchangeDemand;
                if (cast != null)
                {
                    // The placeholders are swapped so the amount comes first, e.g. Amount 50 and
                    // ResourceName "Ore" give "[D] Give 50 Ore".
                    return string.Format("[D] Give {1} {0}", cast.ResourceName, cast.Amount);
                }
            }

            // Normal term.
            {
                var cast = term as DiplomaticTermResourceExchange;
                if (cast != null)
                {
                    return string.Format("Give {1} {0}", cast.ResourceName, cast.Amount);
                }
            }

            // Alliance
            {
                var cast = term as DiplomaticTermAlliance;
                if (cast != null)
                {
                    // Only these three alliance subtypes get friendly labels; any other
                    // DiplomaticTermAlliance shows its full runtime type name.
                    if (term is DiplomaticTermAlliance_CreateAlliance)
                        return "Create Alliance";
                    if (term is DiplomaticTermAlliance_InviteToAlliance)
                        return "Invite To Alliance";
                    if (term is DiplomaticTermAlliance_JoinAlliance)
                        return "Join Alliance";

                    return term.GetType().ToString();
                }
            }

            // Break Alliance
            {
                var cast = term as DiplomaticTermBreakAlliance;
                if (cast != null)
                {
                    if (term is DiplomaticTermBreakAlliance_Generic)
                        return "Leave Alliance (Gn')";

                    return term.GetType().ToString();
                }
            }

            // Demands
            {
                var cast = term as DiplomaticTermTechnologyExchangeDemand;
                if (cast != null)
                {
                    // Demanded technologies keep the full definition name, while the non-demand
                    // branch below strips the prefix.
                    return "[D] " + cast.TechnologyDefinition.Name;
                }
            }

            // Normal term.
            {
                var cast = term as DiplomaticTermTechnologyExchange;
                if (cast != null)
                {
                    // Strips the common prefix, e.g. "TechnologyDefinitionEmpireDevelopment5"
                    // becomes "EmpireDevelopment5".
                    return cast.TechnologyDefinition.Name.ToString().Replace("TechnologyDefinition", string.Empty);
                }
            }

            // Star System Exchange
            {
                var cast = term as DiplomaticTermStarSystemExchange;
                if (cast != null)
                {
                    // The term only stores a GUID, so the star system is resolved through the
                    // entity repository to get its localized name. A missing entity or a wrong
                    // entity type is logged and falls back to the definition name, so the label
                    // never throws on those cases.
                    IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                    IGameEntity gameEntity = null;
                    if (gameEntityRepositoryService.TryGetValue(cast.ColonizedStarSystemGUID, out gameEntity) == false)
                    {
                        Diagnostics.LogError(Diagnostics.Flags.Game, "Could not find game entity #{0} from repository.", cast.ColonizedStarSystemGUID);
                        return term.Definition.Name;
                    }
                    ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
                    if (colonizedStarSystem == null)
                    {
                        Diagnostics.LogError(Diagnostics.Flags.Game, "Game entity #{0} is not a colonized star system.", cast.ColonizedStarSystemGUID);
                        return term.Definition.Name;
                    }

                    return "System " + colonizedStarSystem.LocalizedName;
                }
            }

            // Proposal
            {
                var cast = term as DiplomaticTermProposal;
                if (cast != null)
                {
                    // A proposal is shown as the proposed term's definition name followed by the
                    // chosen empire's name.
                    return string.Format("{0} {1}", cast.ProposedTerm.Definition.Name, cast.ChosenEmpire.LocalizedName);
                }
            }

            return term.Definition.Name;
        }
    }

    /// <summary>
    /// Selects which section RenderWindowBody draws below the tab buttons; it is set by those
    /// buttons and by OnNegotiationContractReady.
    /// </summary>
    private enum Panel
    {
        Negotiation,
        PendingContracts,
        PassedContracts,
        Demands
    }

    /// <summary>
    /// Holds GUI colors saved by PushColor so a tinted button or label can be undone by PopColor.
    /// </summary>
    private readonly Stack<Color> colorStack = new Stack<Color>();

    /// <summary>
    /// Resolved in BuildContext; used for starting negotiations and for every contract query in the
    /// tab counts and lists.
    /// </summary>
    private IDiplomaticContractRepositoryService diplomaticContractRepository;

    /// <summary>
    /// Null means the negotiation tab shows the empire picker; it is set only by a Ready callback
    /// and cleared by Send.
    /// </summary>
    private DiplomaticContract currentContract;

    /// <summary>
    /// Set to the player empire when a negotiation starts and again on every RenderDemands call;
    /// the remove-term and Send orders are posted through its client.
    /// </summary>
    private Empire myEmpire;

    /// <summary>
    /// The empire chosen in the picker; its provided terms fill the right-hand column of the
    /// contract section.
    /// </summary>
    private Empire otherEmpire;

    private Game game;

    /// <summary>
    /// Defaults to the first enum value, Negotiation, until a tab button or the ready callback
    /// changes it.
    /// </summary>
    private Panel activePanel;

    /// <summary>
    /// Kept as a field because immediate-mode GUI returns the scroll offset each frame and needs it
    /// passed back on the next one.
    /// </summary>
    private Vector2 scrollPosition;

    /// <summary>
    /// Stored so the toggle keeps its value between frames.
    /// </summary>
    private bool warUltimatum;

    public DebugUIWindow_Negotiation()
        : base()
    { }

    /// <summary>
    /// Fails when the base context fails, when either service is missing, or when the game has no
    /// empire collection. The repository and game fields it sets are used by every render path.
    /// </summary>
    public override bool BuildContext()
    {
        if (!base.BuildContext())
        {
            return false;
        }

        diplomaticContractRepository = Services.GetService<IDiplomaticContractRepositoryService>();
        if (diplomaticContractRepository == null)
        {
            return false;
        }

        IGameService gameService = Services.GetService<IGameService>();
        if (gameService == null)
        {
            return false;
        }

        // Direct cast, so a game service holding another game type raises InvalidCastException
        // here instead of returning false.
        game = (Game)gameService.Game;
        if (game.Empires == null)
        {
            return false;
        }

        return true;
    }

    protected override void Awake()
    {
        base.Awake();
        // Initial window size in pixels, set after the base Awake.
        size = new Vector2(600, 400);
    }

    /// <summary>
    /// Draws the header, the technology buttons, the tab row and then the active panel, in that
    /// order. The contract counts in the tab labels are queried from the repository on every
    /// repaint.
    /// </summary>
    protected override void RenderWindowBody()
    {
        GUI.skin = DebugUIController.ContentSkin;

        // The player empire's name is drawn in its own color only while the window is not pinned.
        if (IsPinned == false)
        {
            PushColor(Gui.PlayerEmpire.Color);
            GUILayout.Box(Gui.PlayerEmpire.Name, DebugUIController.ContentSkin.GetStyle("ClearBox"));
            PopColor();
        }

        this.RenderTechnologies();

        GUILayout.BeginHorizontal();
        {
            if (GUILayout.Button("Negotiation"))
            {
                this.activePanel = Panel.Negotiation;
            }

            if (GUILayout.Button(string.Format("Pending Contracts ({0})", GetPendingContractsCount())))
            {
                this.activePanel = Panel.PendingContracts;
            }

            if (GUILayout.Button(string.Format("Passed Contracts ({0})", GetPassedContractsCount())))
            {
                this.activePanel = Panel.PassedContracts;
            }

            if (GUILayout.Button("Demands"))
            {
                this.activePanel = Panel.Demands;
            }
        }
        GUILayout.EndHorizontal();

        switch (this.activePanel)
        {
            case Panel.Negotiation:
                RenderContractNegotiation();
                break;
            case Panel.PendingContracts:
                RenderPendingContracts();
                break;
            case Panel.PassedContracts:
                RenderPassedContracts();
                break;
            case Panel.Demands:
                this.RenderDemands();
                break;
            default:
                // Reached only for a Panel value outside the declared ones.
                throw new ArgumentOutOfRangeException();
        }

        // Clears the skin so GUI code drawn after this window uses the default skin again.
        GUI.skin = null;
    }

    /// <summary>
    /// Shows one unlock button per technology. Each button is disabled once its technology is
    /// Researched, and a click posts an OrderUnlockTechnology for the player empire.
    /// </summary>
    private void RenderTechnologies()
    {
        GUILayout.BeginHorizontal();

        if (Gui.PlayerEmpire == null)
        {
            return;
        }

        DepartmentOfScience scienceAgency = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
        if (scienceAgency == null)
        {
            return;
        }

        GUILayout.Label("Technologies");

        // GUI.enabled applies to every control drawn after it, so it is set before each button and
        // restored to true after the last one.
        GUI.enabled = scienceAgency.GetTechnologyState(TechnologyDefinitionEmpireDevelopment5) != ScienceConstructibleElement.State.Researched;
        if (GUILayout.Button(Gui.Localize(Gui.GetTitle(TechnologyDefinitionEmpireDevelopment5))))
        {
            Order order = new OrderUnlockTechnology(Gui.PlayerEmpire.Index, TechnologyDefinitionEmpireDevelopment5, false);
            Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
        }

        GUI.enabled = scienceAgency.GetTechnologyState(TechnologyDefinitionEmpireDevelopment12) != ScienceConstructibleElement.State.Researched;
        if (GUILayout.Button(Gui.Localize(Gui.GetTitle(TechnologyDefinitionEmpireDevelopment12))))
        {
            Order order = new OrderUnlockTechnology(Gui.PlayerEmpire.Index, TechnologyDefinitionEmpireDevelopment12, false);
            Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
        }

        GUI.enabled = true;

        GUILayout.EndHorizontal();
    }

    private void RenderContractNegotiation()
    {
        if (this.currentContract == null)
        {
            GUILayout.BeginHorizontal();

            // Lists every major empire except the player's own as a colored button; clicking one
            // starts a negotiation with it.
            foreach (MajorEmpire majorEmpire in game.EnumerableMajorEmpires)
            {
                if (majorEmpire == Gui.PlayerEmpire)
                {
                    continue;
                }

                PushColor();
                GUI.color = majorEmpire.Color;

                if (GUILayout.Button(majorEmpire.LocalizedName))
                {
                    this.myEmpire = Gui.PlayerEmpire;
                    this.otherEmpire = majorEmpire;
                    uint ticket;
                    // The contract is not available on return. It only becomes current when the
                    // repository calls OnNegotiationContractReady with Ready.
                    diplomaticContractRepository.InitializeAndStartContractStub(myEmpire, otherEmpire, ContractStubDefinition.Names.Negotiation, out ticket, OnNegotiationContractReady);
                }


                PopColor();
            }

            GUILayout.EndHorizontal();

            // The skin is cleared around the toggle so it is drawn with the default skin, then the
            // content skin is restored for the rest of the body.
            GUI.skin = null;

            warUltimatum = GUILayout.Toggle(warUltimatum, "War Ultimatum");

            GUI.skin = DebugUIController.ContentSkin;

            return;
        }

        // One scroll view wraps the column headers, the available terms, the contract terms and
        // the action buttons, using the offset kept in scrollPosition.
        this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition);

        {
            GUILayout.BeginHorizontal();

            GUILayout.BeginVertical(GUILayout.Width(300f));
            {
                GUILayout.Box("My Terms", "Centered");
            }
            GUILayout.EndVertical();

            GUILayout.BeginVertical(GUILayout.Width(300f));
            {
                GUILayout.Box("Their Terms", "Centered");
            }
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();
        }
        {
            GUILayout.Box("Available Terms", "ClearBox");

            GUILayout.BeginHorizontal();

            GUILayout.BeginVertical(GUILayout.Width(300));
            // Terms the player could give and terms the other empire could give sit side by side
            // in two columns, each 300 pixels wide.
            RenderMyAvailableTerms();
            GUILayout.EndVertical();

            GUILayout.BeginVertical(GUILayout.Width(300));
            RenderTheirAvailableTerms();
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();
        }

        {
            GUILayout.Box("Contract", "ClearBox");

            GUILayout.BeginHorizontal();

            GUILayout.BeginVertical(GUILayout.MinWidth(300f));
            {
                // Non-symmetrical terms are grouped by the empire that provides them: the player
                // on the left and the other empire on the right.
                RenderUnilateralTerms(myEmpire);
            }
            GUILayout.EndVertical();

            GUILayout.BeginVertical(GUILayout.MinWidth(300f));
            {
                RenderUnilateralTerms(otherEmpire);
            }
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();

            GUILayout.BeginVertical();
            // Symmetrical terms bind both sides, so they are listed once below the two columns.
            RenderBilateralTerms();
            GUILayout.EndVertical();
        }

        {
            GUILayout.Box("Actions", "ClearBox");
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Cancel"))
            {
                // Posts the Inactive state for the contract; currentContract itself is not cleared
                // here.
                Cyrotor.Unity.Game.Orders.Order order = new OrderChangeDiplomaticContractState(currentContract, DiplomaticContractState.Inactive);
                Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
            }

            // Drawn disabled, so the Reset button never reacts to clicks.
            GUI.enabled = false;
            GUILayout.Button("Reset");
            GUI.enabled = true;

            if (GUILayout.Button("Send"))
            {
                Cyrotor.Unity.Game.Orders.Order order = new OrderChangeDiplomaticContractState(currentContract, DiplomaticContractState.Proposed);
                myEmpire.PlayerControllers.Client.PostOrder(order);

                // Clearing the current contract returns the tab to the empire picker on the next
                // frame, while the Proposed state travels through the posted order.
                currentContract = null;
            }
            GUILayout.EndHorizontal();
        }

        GUILayout.EndScrollView();
    }

    /// <summary>
    /// Lists terms from the foreign affairs database that pass the prerequisite check and are not
    /// hidden. Each definition can expand into several concrete terms, and each of these becomes a
    /// button that posts an order adding it to the first option of the current contract. termsCount
    /// counts the terms listed, not the clicks, so "None" appears only when nothing qualified.
    /// </summary>
    private void RenderMyAvailableTerms()
    {
        IDatabase<ForeignAffairsConstructibleElement> foreignAffairsDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ForeignAffairsConstructibleElement>(false);
        int termsCount = 0;
        foreach (ForeignAffairsConstructibleElement constructibleElement in foreignAffairsDatabase)
        {
            DiplomaticTermDefinition diplomaticTermDefinition = constructibleElement as DiplomaticTermDefinition;
            if (diplomaticTermDefinition == null)
            {
                continue;
            }

            // Only Options[0] is checked and edited; the empires are passed in the order proposer,
            // initiator, receiver.
            bool basePrerequisites = DepartmentOfForeignAffairs.CheckDiplomaticTermPrerequisites(diplomaticTermDefinition, currentContract, currentContract.Options[0], currentContract.EmpireWhichProposes, currentContract.EmpireWhichInitiated, currentContract.EmpireWhichReceives);
            if (basePrerequisites == false)
            {
                continue;
            }

            if (diplomaticTermDefinition.Hidden == true)
            {
                continue;
            }

            List<DiplomaticTerm> availableTerms = new List<DiplomaticTerm>();
            // GetDiplomaticTerms fills availableTerms through the ref parameter with the concrete
            // terms for this definition, with the proposing empire passed before the receiving
            // one.
            DepartmentOfForeignAffairs.GetDiplomaticTerms(diplomaticTermDefinition, currentContract, currentContract.Options[0], currentContract.EmpireWhichProposes, currentContract.EmpireWhichReceives, ref availableTerms);
            foreach (DiplomaticTerm term in availableTerms)
            {
                if (GUILayout.Button(string.Format("{0}", Helper.FormatDiplomaticTermName(term))) == true)
                {
                    List<DiplomaticTermChange> changes = new List<DiplomaticTermChange>
                            {
                                DiplomaticTermChange.Add(term)
                            };
                    Cyrotor.Unity.Game.Orders.Order order = new OrderChangeDiplomaticContractTermsCollection(currentContract, changes, false);
                    currentContract.EmpireWhichInitiated.PlayerControllers.Client.PostOrder(order);
                }

                termsCount++;
            }
        }

        if (termsCount == 0)
        {
            GUILayout.Label("None");
        }
    }

    /// <summary>
    /// Mirrors RenderMyAvailableTerms with the empire roles swapped in both the prerequisite check
    /// and the term lookup, so it lists terms the other side would provide. The add orders are
    /// still posted through the initiating empire's client.
    /// </summary>
    private void RenderTheirAvailableTerms()
    {
        IDatabase<ForeignAffairsConstructibleElement> foreignAffairsDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ForeignAffairsConstructibleElement>(false);
        int termsCount = 0;
        foreach (ForeignAffairsConstructibleElement constructibleElement in foreignAffairsDatabase)
        {
            DiplomaticTermDefinition diplomaticTermDefinition = constructibleElement as DiplomaticTermDefinition;
            if (diplomaticTermDefinition == null)
            {
                continue;
            }

            // They.
            bool basePrerequisites = DepartmentOfForeignAffairs.CheckDiplomaticTermPrerequisites(diplomaticTermDefinition, currentContract, currentContract.Options[0], currentContract.EmpireWhichProposes, currentContract.EmpireWhichReceives, currentContract.EmpireWhichInitiated);
            if (basePrerequisites == false)
            {
                continue;
            }

            if (diplomaticTermDefinition.Hidden == true)
            {
                continue;
            }

            List<DiplomaticTerm> availableTerms = new List<DiplomaticTerm>();
            DepartmentOfForeignAffairs.GetDiplomaticTerms(diplomaticTermDefinition, currentContract, currentContract.Options[0], currentContract.EmpireWhichReceives, currentContract.EmpireWhichProposes, ref availableTerms);
            foreach (DiplomaticTerm term in availableTerms)
            {
                if (GUILayout.Button(string.Format("{0}", Helper.FormatDiplomaticTermName(term))) == true)
                {
                    List<DiplomaticTermChange> changes = new List<DiplomaticTermChange>
                        {
                            DiplomaticTermChange.Add(term)
                        };
                    Cyrotor.Unity.Game.Orders.Order order = new OrderChangeDiplomaticContractTermsCollection(currentContract, changes, false);
                    // The add order for the other side's terms goes through the same initiating
                    // empire's client as in RenderMyAvailableTerms.
                    currentContract.EmpireWhichInitiated.PlayerControllers.Client.PostOrder(order);
                }

                termsCount++;
            }
        }

        if (termsCount == 0)
        {
            GUILayout.Label("None");
        }
    }

    /// <summary>
    /// Shows the non-symmetrical terms of the first option provided by the given empire. Clicking
    /// one posts a removal by the term's Index through myEmpire's client, so the contract shrinks
    /// once that order is applied.
    /// </summary>
    private void RenderUnilateralTerms(Empire empireWhichProvides)
    {
        for (int i = 0; i < currentContract.Options[0].Terms.Count; i++)
        {
            DiplomaticTerm term = currentContract.Options[0].Terms[i];

            if (term.Definition.ApplicationMethod == DiplomaticTerm.ApplicationMethod.Symmetrical
                || term.EmpireWhichProvides != empireWhichProvides)
            {
                continue;
            }

            if (GUILayout.Button(Helper.FormatDiplomaticTermName(term)) == true)
            {
                List<DiplomaticTermChange> changes = new List<DiplomaticTermChange>
                {
                    DiplomaticTermChange.Remove(term.Index)
                };
                Cyrotor.Unity.Game.Orders.Order order = new OrderChangeDiplomaticContractTermsCollection(currentContract, changes, false);
                myEmpire.PlayerControllers.Client.PostOrder(order);
            }
        }
    }

    /// <summary>
    /// Shows only symmetrical terms of the first option; clicking one removes it by Index in the
    /// same way as in RenderUnilateralTerms.
    /// </summary>
    private void RenderBilateralTerms()
    {
        for (int i = 0; i < currentContract.Options[0].Terms.Count; i++)
        {
            DiplomaticTerm term = currentContract.Options[0].Terms[i];

            if (term.Definition.ApplicationMethod != DiplomaticTerm.ApplicationMethod.Symmetrical)
            {
                continue;
            }

            if (GUILayout.Button(Helper.FormatDiplomaticTermName(term)) == true)
            {
                List<DiplomaticTermChange> changes = new List<DiplomaticTermChange>
                    {
                        DiplomaticTermChange.Remove(term.Index)
                    };
                Cyrotor.Unity.Game.Orders.Order order = new OrderChangeDiplomaticContractTermsCollection(currentContract, changes, false);
                myEmpire.PlayerControllers.Client.PostOrder(order);
            }
        }
    }

    /// <summary>
    /// Uses the same predicate as RenderPendingContracts, so the tab label and the list agree:
    /// contracts received by the player that are in the Proposed state.
    /// </summary>
    private int GetPendingContractsCount()
    {
        return diplomaticContractRepository.FindAll(c => c.EmpireWhichReceives == Gui.PlayerEmpire && c.State == DiplomaticContractState.Proposed).Count();
    }

    /// <summary>
    /// Counts contracts in which the player is receiver, proposer or initiator and whose state is
    /// Signed, Refused, Ignored or Acknowledged. The predicate must stay identical to the one in
    /// RenderPassedContracts.
    /// </summary>
    private int GetPassedContractsCount()
    {
        return diplomaticContractRepository.FindAll(c =>
            (c.EmpireWhichReceives == Gui.PlayerEmpire
            || c.EmpireWhichProposes == Gui.PlayerEmpire
            || c.EmpireWhichInitiated == Gui.PlayerEmpire)
            && (c.State == DiplomaticContractState.Signed
            || c.State == DiplomaticContractState.Refused
            || c.State == DiplomaticContractState.Ignored
            || c.State == DiplomaticContractState.Acknowledged)).Count();
    }

    /// <summary>
    /// Draws one block per received contract in the Proposed state, using the same filter as
    /// GetPendingContractsCount.
    /// </summary>
    private void RenderPendingContracts()
    {
        foreach (DiplomaticContract contract in diplomaticContractRepository.FindAll(c => c.EmpireWhichReceives == Gui.PlayerEmpire && c.State == DiplomaticContractState.Proposed))
        {
            RenderPendingContract(contract);
        }
    }

    /// <summary>
    /// Draws one block per finished contract involving the player, using the same filter as
    /// GetPassedContractsCount.
    /// </summary>
    private void RenderPassedContracts()
    {
        foreach (DiplomaticContract contract in diplomaticContractRepository.FindAll(c =>
            (c.EmpireWhichReceives == Gui.PlayerEmpire
            || c.EmpireWhichProposes == Gui.PlayerEmpire
            || c.EmpireWhichInitiated == Gui.PlayerEmpire)
            && (c.State == DiplomaticContractState.Signed
            || c.State == DiplomaticContractState.Refused
            || c.State == DiplomaticContractState.Ignored
            || c.State == DiplomaticContractState.Acknowledged)))
        {
            RenderPassedContract(contract);
        }
    }

    /// <summary>
    /// Lists each rival major empire in its own color, together with the player's diplomatic
    /// pressure toward it. The "0.##" format keeps at most two decimals, e.g. 3.14159 shows as
    /// "3.14" and 2 shows as "2". It returns quietly when there is no player empire or no foreign
    /// affairs agency.
    /// </summary>
    private void RenderDemands()
    {
        myEmpire = Gui.PlayerEmpire;
        if (myEmpire == null)
        {
            return;
        }

        DepartmentOfForeignAffairs diplomacyAgency = myEmpire.GetAgency<DepartmentOfForeignAffairs>();
        if (diplomacyAgency == null)
        {
            return;
        }

        foreach (MajorEmpire majorEmpire in game.EnumerableMajorEmpires)
        {
            if (majorEmpire == Gui.PlayerEmpire)
            {
                continue;
            }

            PushColor();
            GUI.color = majorEmpire.Color;

            GUILayout.Label(string.Format("{0} ({1:0.##})", majorEmpire.LocalizedName, diplomacyAgency.GetDiplomaticPressureValueTowardEmpire(majorEmpire)));

            PopColor();
        }
    }

    /// <summary>
    /// Shows a contract header, then one column of term labels per option, then a row of sign
    /// buttons and a row with Ignore and Refuse. Each button posts a state-change order through the
    /// player empire's client.
    /// </summary>
    private void RenderPendingContract(DiplomaticContract contract)
    {
        GUILayout.BeginHorizontal();

        // The header uses rich-text bold tags around the contract GUID and the initiating and
        // receiving empire names.
        GUILayout.Label(string.Format("<b>#{0}: From {1} To {2}</b>", contract.GUID, contract.EmpireWhichInitiated.LocalizedName, contract.EmpireWhichReceives.LocalizedName));

        GUILayout.FlexibleSpace();

        GUILayout.Label(string.Format("<b>{0} | {1}</b>", contract.GetPropositionMethod(), contract.State));

        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();

        for (int i = 0; i < contract.Options.Count; i++)
        {
            DiplomaticOption option = contract.Options[i];

            GUILayout.BeginVertical();
            foreach (DiplomaticTerm term in option.Terms)
            {
                GUILayout.Label(Helper.FormatDiplomaticTermName(term));
            }
            GUILayout.EndHorizontal();
        }

        GUILayout.EndVertical();

        GUILayout.BeginHorizontal();

        PushColor();
        GUI.color = Color.green;
        GUI.enabled = contract.IsTransitionPossible(DiplomaticContractState.Signed);

        for (int i = 0; i < contract.Options.Count; i++)
        {
            // There is one button per option, and each is enabled only when its option has terms.
            // The option index is sent with the order, e.g. "Sign#1" signs Options[1].
            GUI.enabled = contract.Options[i].Terms.Count > 0;
            if (GUILayout.Button(string.Format("Sign#{0}", i)))
            {
                Cyrotor.Unity.Game.Orders.Order order = new OrderChangeDiplomaticContractState(contract, DiplomaticContractState.Signed, i);
                Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
            }
            GUI.enabled = true;
        }

        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUI.color = Color.yellow;
        // Ignore and Refuse are enabled from the contract's own transition check and always send
        // option index 0.
        GUI.enabled = contract.IsTransitionPossible(DiplomaticContractState.Ignored);
        if (GUILayout.Button("Ignore"))
        {
            Cyrotor.Unity.Game.Orders.Order order = new OrderChangeDiplomaticContractState(contract, DiplomaticContractState.Ignored, 0);
            Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
        }

        GUI.color = Color.red;
        GUI.enabled = contract.IsTransitionPossible(DiplomaticContractState.Refused);
        if (GUILayout.Button("Refuse"))
        {
            Cyrotor.Unity.Game.Orders.Order order = new OrderChangeDiplomaticContractState(contract, DiplomaticContractState.Refused, 0);
            Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
        }
        GUI.enabled = true;

        PopColor();

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Shows a header with the proposition method and state, followed by the terms of the first
    /// option only.
    /// </summary>
    private void RenderPassedContract(DiplomaticContract contract)
    {
        GUILayout.BeginHorizontal();

        GUILayout.Label(string.Format("#{0}: From {1} To {2}", contract.GUID, contract.EmpireWhichInitiated.LocalizedName, contract.EmpireWhichReceives.LocalizedName));

        GUILayout.FlexibleSpace();

        GUILayout.Label(string.Format("{0} | {1}", contract.GetPropositionMethod(), contract.State));

        GUILayout.EndHorizontal();

        foreach (DiplomaticTerm term in contract.Options[0].Terms)
        {
            GUILayout.Label(Helper.FormatDiplomaticTermName(term));
        }
    }

    /// <summary>
    /// Handles the result of the stub started in RenderContractNegotiation. On Ready it makes the
    /// contract current, switches to the negotiation tab and, when the contract is not already in
    /// the Negotiation state, posts an order to move it there. Failure is only logged, so the
    /// picker stays visible, while Unset or an unknown result throws.
    /// </summary>
    private void OnNegotiationContractReady(DiplomaticContract contract, ContractStubInitializer.Result result, uint ticketNumber)
    {
        switch (result)
        {
            case ContractStubInitializer.Result.Failure:
                Game.LogError("Negotiation initialization failed.");
                break;
            case ContractStubInitializer.Result.Ready:
                this.currentContract = contract;
                this.activePanel = Panel.Negotiation;

                if (contract.State != DiplomaticContractState.Negotiation)
                {
                    Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(new OrderChangeDiplomaticContractState(contract, DiplomaticContractState.Negotiation));
                }
                break;
            case ContractStubInitializer.Result.Unset:
                throw new ArgumentException(result.ToString());
            default:
                throw new ArgumentOutOfRangeException(result.ToString());
        }
    }

    /// <summary>
    /// Saves the current color without changing it, for callers that set GUI.color themselves
    /// afterwards.
    /// </summary>
    private void PushColor()
    {
        this.colorStack.Push(GUI.color);
    }

    /// <summary>
    /// Saves the current color and then applies the new one, so a later PopColor has something to
    /// pop.
    /// </summary>
    private void PushColor(Color newColor)
    {
        this.colorStack.Push(GUI.color);
        GUI.color = newColor;
    }

    /// <summary>
    /// Pops a saved color only when the stack holds one, so an unmatched call leaves the stack
    /// empty rather than throwing.
    /// </summary>
    private void PopColor()
    {
        if (this.colorStack.Count > 0)
        {
            GUI.color = this.colorStack.Pop();
        }
        GUI.color = Color.white;
    }
}
