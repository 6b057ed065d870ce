/*
 * A debug window for the active player's research. It lists technologies, technology links and the
 * research queue on three tabs. BuildContext loads the science and link databases once, then binds
 * the current empire and its DepartmentOfScience. RenderWindowBody swaps two delegates to choose
 * the tab body and its optional toolbar. Every button acts on the empire, either by posting orders
 * through the client player controller or, for link Unlock, by calling the department directly.
 * Fold states, cached localized titles and helper scores persist between frames so the list can be
 * filtered and expanded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor;

public class DebugUIWindow_Research : DebugUIWindow_Draggable
{
    /// <summary>
    /// Signature shared by the tab body renderers and the toolbar renderer so RenderWindowBody can
    /// switch tabs by reassigning them.
    /// </summary>
    private delegate void RenderMode();

    /// <summary>
    /// Set only once Initialize succeeds, so a failed database load is retried on the next
    /// BuildContext call.
    /// </summary>
    private bool initialized;

    private Vector2 scrollPos;
    /// <summary>
    /// Body of the selected tab, drawn inside the scroll view; starts as the Techs tab in Awake.
    /// </summary>
    private RenderMode renderDelegate;
    /// <summary>
    /// Toolbar drawn above the scroll view; only the Techs tab has one, the other tabs set it to
    /// null.
    /// </summary>
    private RenderMode renderToolbarDelegate;

    /// <summary>
    /// Bound in BuildContext; all orders are posted for this empire's index.
    /// </summary>
    private Empire empire;
    private DepartmentOfScience departmentOfScience;
    /// <summary>
    /// Database snapshot taken once in Initialize; it may hold entries that are not
    /// TechnologyDefinition, and those are skipped when drawing.
    /// </summary>
    private ScienceConstructibleElement[] scienceConstructibleElements;
    private TechnologyLinkDefinition[] linksDefinitions;

    /// <summary>
    /// Case-insensitive search text from the Techs toolbar; empty means show everything.
    /// </summary>
    private string filter = string.Empty;

    /// <summary>
    /// Cache of localized titles per technology name, filled lazily by GetTechLocalizedTitle so the
    /// GUI lookup runs once per name.
    /// </summary>
    private Dictionary<StaticString, string> localizedTitlesByName = new Dictionary<StaticString, string>();
    /// <summary>
    /// Filled only when the S button is pressed; names without a score show an empty label.
    /// </summary>
    private Dictionary<StaticString, float> technologyHelperScoreByName = new Dictionary<StaticString, float>();

    /// <summary>
    /// Returns false until the databases, the base context, the active player controller, its
    /// Empire and the science agency are all available, which keeps the render methods from running
    /// against missing state.
    /// </summary>
    public override bool BuildContext()
    {
        if (!initialized)
        {
            // Database loading happens before base.BuildContext and only until it first succeeds.
            initialized = Initialize();
            if (!initialized)
            {
                return false;
            }
        }

        if (!base.BuildContext())
        {
            return false;
        }

        IPlayerControllerRepositoryService playerControllerRepositoryService =
            Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
        {
            return false;
        }

        // Only an Empire is accepted; any other empire type makes the context fail.
        empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        if (empire == null)
        {
            return false;
        }

        departmentOfScience = empire.GetAgency<DepartmentOfScience>();
        if (departmentOfScience == null)
        {
            return false;
        }
        return true;
    }

    protected override void Awake()
    {
        base.Awake();

        // Default window size in pixels, then the Techs tab is selected.
        this.size = new Vector2(900, 550);
        renderDelegate = Render_Technologies;
        renderToolbarDelegate = Render_TechToolbar;
    }

    /// <summary>
    /// Draws a tab strip, the toolbar of the selected tab, then the selected body inside one shared
    /// scroll view, so the scroll position carries over when tabs change.
    /// </summary>
    protected override void RenderWindowBody()
    {
        GUI.skin = DebugUIController.ContentSkin;

        GUILayout.BeginHorizontal();
        // The selected tab is drawn as a plain box instead of a button, so it cannot be clicked
        // again; clicking another tab replaces both delegates.
        if (renderDelegate == Render_Technologies)
        {
            GUILayout.Box("Techs", DebugUIController.ContentSkin.GetStyle("ClearBox"));
        }
        else if (GUILayout.Button("Techs"))
        {
            renderDelegate = Render_Technologies;
            renderToolbarDelegate = Render_TechToolbar;
        }

        if (renderDelegate == Render_Links)
        {
            GUILayout.Box("Links", DebugUIController.ContentSkin.GetStyle("ClearBox"));
        }
        else if (GUILayout.Button("Links"))
        {
            renderDelegate = Render_Links;
            renderToolbarDelegate = null;
        }

        if (renderDelegate == Render_Queue)
        {
            GUILayout.Box("Queue", DebugUIController.ContentSkin.GetStyle("ClearBox"));
        }
        else if (GUILayout.Button("Queue"))
        {
            renderDelegate = Render_Queue;
            renderToolbarDelegate = null;
        }

        GUILayout.EndHorizontal();

        if (renderToolbarDelegate != null)
        {
            renderToolbarDelegate();
        }

        // The returned position is stored back so the scroll survives between frames.
        scrollPos = GUILayout.BeginScrollView(scrollPos);

        if (renderDelegate != null)
        {
            renderDelegate();
        }

        GUILayout.EndScrollView();

        // Resetting the skin keeps the content skin from leaking into other GUI drawn later.
        GUI.skin = null;
    }

    /// <summary>
    /// Fails if either database is missing, if the technology list is null or empty, or if the link
    /// list is null; an empty link list is accepted.
    /// </summary>
    private bool Initialize()
    {
        IDatabase<ScienceConstructibleElement> scienceConstructibleElementDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ScienceConstructibleElement>(false);
        if (scienceConstructibleElementDatabase == null)
        {
            return false;
        }

        this.scienceConstructibleElements = scienceConstructibleElementDatabase.GetValues();
        if (scienceConstructibleElements == null || scienceConstructibleElements.Length == 0)
        {
            return false;
        }

        IDatabase<TechnologyLinkDefinition> linksDefinitionDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<TechnologyLinkDefinition>(false);
        if (linksDefinitionDatabase == null)
        {
            return false;
        }

        this.linksDefinitions = linksDefinitionDatabase.GetValues();
        if (linksDefinitions == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Draws the search field, a clear button that appears only while text is entered, fold-all and
    /// unfold-all buttons, Unlock All, and S to compute helper scores.
    /// </summary>
    private void Render_TechToolbar()
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Find: ", GUILayout.Width(50));
        filter = GUILayout.TextField(filter);

        if (!string.IsNullOrEmpty(filter))
        {
            if (GUILayout.Button("<color=#ff0000>x</color>", GUILayout.Width(30)))
            {
                filter = string.Empty;
            }
        }

        // Sets UnfoldedInDebugTool on every TechnologyDefinition, the same flag each row's toggle
        // edits, so all rows expand at once.
        if (GUILayout.Button("<b>+</b>", GUILayout.Width(30)))
        {
            for (int i = 0; i < scienceConstructibleElements.Length; i++)
            {
                TechnologyDefinition techno = scienceConstructibleElements[i] as TechnologyDefinition;
                if (techno != null)
                {
                    techno.UnfoldedInDebugTool = true;
                }
            }
        }

        if (GUILayout.Button("<b>-</b>", GUILayout.Width(30)))
        {
            for (int i = 0; i < scienceConstructibleElements.Length; i++)
            {
                TechnologyDefinition techno = scienceConstructibleElements[i] as TechnologyDefinition;
                if (techno != null)
                {
                    techno.UnfoldedInDebugTool = false;
                }
            }
        }

        // Posts one OrderUnlockTechnology per element, including elements that are not
        // TechnologyDefinition, using the three-argument form with false.
        if (GUILayout.Button("<color=#ff8000>Unlock All</color>", GUILayout.Width(100)))
        {
            var playerController = this.empire.PlayerControllers.Client;
            for (int i = 0; i < this.scienceConstructibleElements.Length; i++)
            {
                Order order = new OrderUnlockTechnology(this.empire.Index, this.scienceConstructibleElements[i].Name, false);
                playerController.PostOrder(order);
            }
        }

        if (GUILayout.Button("<b>S</b>", GUILayout.Width(40)))
        {
            this.ComputeTechnologyHelperScores();
        }

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Draws every TechnologyDefinition that passes the filter, with its requirements and unlocks
    /// available for expansion.
    /// </summary>
    private void Render_Technologies()
    {
        for (int i = 0; i < this.scienceConstructibleElements.Length; i++)
        {
            ScienceConstructibleElement scienceConstructibleElement = this.scienceConstructibleElements[i];
            if (scienceConstructibleElement != null)
            {
                TechnologyDefinition technologyDefinition = scienceConstructibleElement as TechnologyDefinition;
                if (technologyDefinition != null)
                {
                    string techLocalizedTitle = GetTechLocalizedTitle(technologyDefinition.Name);
                    // The match is a lowercase substring test on either the internal name or the
                    // localized title; for example the filter "arm" shows a technology whose name
                    // contains "Armor" even if its title does not.
                    if (string.IsNullOrEmpty(filter)
                        || technologyDefinition.Name.ToString().ToLowerInvariant().Contains(filter.ToLowerInvariant()) ||
                        (!string.IsNullOrEmpty(techLocalizedTitle) &&
                         techLocalizedTitle.ToLowerInvariant().Contains(filter.ToLowerInvariant())))
                    {
                        DrawTechnology(technologyDefinition, techLocalizedTitle, showUnlocks: true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks the research queue in order with PeekAt and draws each entry without the unlock list;
    /// entries that are not TechnologyDefinition produce no row.
    /// </summary>
    private void Render_Queue()
    {
        for (int index = 0; index < departmentOfScience.ResearchQueue.Length; index++)
        {
            Construction construction = departmentOfScience.ResearchQueue.PeekAt(index);
            ScienceConstructibleElement scienceConstructibleElement =
                construction.ConstructibleElement as ScienceConstructibleElement;
            string techLocalizedTitle = GetTechLocalizedTitle(scienceConstructibleElement.Name);
            DrawTechnology(scienceConstructibleElement, techLocalizedTitle);
        }
    }

    /// <summary>
    /// Draws one block per link definition in database order, with no filtering.
    /// </summary>
    private void Render_Links()
    {
        for (int i = 0; i < this.linksDefinitions.Length; i++)
        {
            TechnologyLinkDefinition linkDefinition = this.linksDefinitions[i];
                
            this.DrawLinkDefinition(linkDefinition);
        }
    }

    /// <summary>
    /// Draws one row with fold toggle, helper score, state, action buttons and Unlock, then, when
    /// showUnlocks is true and the row is unfolded, the required technologies and what the
    /// technology unlocks.
    /// </summary>
    private void DrawTechnology(ScienceConstructibleElement scienceConstructibleElement, string techLocalizedTitle, bool showUnlocks = false)
    {
        TechnologyDefinition technologyDefinition = scienceConstructibleElement as TechnologyDefinition;
        // Everything below needs the TechnologyDefinition fold flag, so other element types draw
        // nothing.
        if (technologyDefinition == null) return;

        GUILayout.BeginHorizontal();
        // State is read each frame, so colors and buttons follow queue and research changes
        // immediately.
        ScienceConstructibleElement.State technologyState = this.departmentOfScience.GetTechnologyState(scienceConstructibleElement);
        string colorStr = "white";
        string technologyDescription = null;
        switch (technologyState)
        {
            case ScienceConstructibleElement.State.NotAvailable:
                colorStr = "red";
                break;
            case ScienceConstructibleElement.State.Available:
                colorStr = "cyan";
                break;
            case ScienceConstructibleElement.State.Queued:
                colorStr = "yellow";
                break;
            case ScienceConstructibleElement.State.InProgress:
                colorStr = "yellow";
                // Only in-progress research shows remaining turns, drawn later in parentheses
                // after the score.
                technologyDescription = this.departmentOfScience.GetTechnologyRemainingTurn(technologyDefinition).ToString();
                break;
            case ScienceConstructibleElement.State.Researched:
                colorStr = "green";
                break;
        }

        // Costs are formatted for this empire with its simulation object passed under the
        // "Context" key.
        string costStr = Gui.FormatCosts_UnityGUI(scienceConstructibleElement,
            this.empire,
            new[] { new KeyValuePair<StaticString, object>("Context", this.empire.SimulationObject) });

        string displayName = null;
        if (!string.IsNullOrEmpty(techLocalizedTitle))
        {
            // With a localized title the label reads as internal name, title in parentheses, then
            // costs in brackets; without one the title part is left out.
            displayName = string.Format("<color=white>{0}</color> ({1}) [{2}]", scienceConstructibleElement.Name, techLocalizedTitle, costStr);
        }
        else
        {
            displayName = string.Format("<color=white>{0}</color> [{1}]", scienceConstructibleElement.Name, costStr);
        }

        // The toggle label is the row's name, and its value is written back to the definition, so
        // the fold state is shared with the +/- toolbar buttons.
        technologyDefinition.UnfoldedInDebugTool = GUILayout.Toggle(technologyDefinition.UnfoldedInDebugTool, displayName);

        GUILayout.FlexibleSpace();

        float technologyHelperScore;
        if (this.technologyHelperScoreByName.TryGetValue(technologyDefinition.Name, out technologyHelperScore))
        {
            GUILayout.Label(technologyHelperScore.ToString());
        }
        else
        {
            // An empty label still takes the score's slot, so rows with and without scores lay out
            // the same way.
            GUILayout.Label(string.Empty);
        }

        if (technologyDescription != null)
        {
            GUILayout.Label("(" + technologyDescription + ")");
        }

        GUILayout.Label(string.Format("<color={1}>{0}</color>", technologyState, colorStr));

        if (technologyDefinition != null)
        {
            // Available technologies offer Queue, which appends at the tail; queued or in-progress
            // ones offer Dequeue; NotAvailable and Researched get no queue button.
            switch (technologyState)
            {
                case ScienceConstructibleElement.State.NotAvailable:
                case ScienceConstructibleElement.State.Researched:
                    break;
                case ScienceConstructibleElement.State.Available:
                    if (GUILayout.Button("Queue"))
                    {
                        Order order = new OrderQueueResearch(this.empire.Index, technologyDefinition, OrderQueueResearch.QueuePosition.Tail);
                        this.empire.PlayerControllers.Client.PostOrder(order);
                    }

                    break;
                case ScienceConstructibleElement.State.Queued:
                case ScienceConstructibleElement.State.InProgress:
                    if (GUILayout.Button("Dequeue"))
                    {
                        // Finds the queue entry by element name and cancels it by that
                        // construction's GUID; if no entry matches, nothing is posted.
                        Construction construction = this.departmentOfScience.ResearchQueue.Get(delegate(Construction c)
                        {
                            return c.ConstructibleElement.Name == scienceConstructibleElement.Name;
                        });
                        if (construction != null)
                        {
                            Order order = new OrderCancelResearch(this.empire.Index, construction.GUID);
                            this.empire.PlayerControllers.Client.PostOrder(order);
                        }
                    }

                    break;
            }
        }

        // Unlock is disabled only for researched technologies; GUI.enabled is restored right after
        // so the controls that follow stay clickable.
        GUI.enabled = technologyState != ScienceConstructibleElement.State.Researched;
        if (GUILayout.Button("Unlock"))
        {
            Order order = new OrderUnlockTechnology(this.empire.Index, scienceConstructibleElement.Name);
            this.empire.PlayerControllers.Client.PostOrder(order);
        }
        GUI.enabled = true;

        GUILayout.EndHorizontal();

        // The expanded details and the thin separator are drawn only on the Techs tab.
        if (showUnlocks)
        {
            if (technologyDefinition.UnfoldedInDebugTool)
            {
                // Required technologies are listed with "->" and unlocks with "+", each unlock
                // followed by its localized GUI title when a GUI element exists for its name.
                var requiredTechnologyDefs = scienceConstructibleElement.GetRequiredTechnologies();
                if (requiredTechnologyDefs != null)
                    for (int j = 0; j < requiredTechnologyDefs.Count; j++)
                    {
                        ScienceConstructibleElement requiredTechnologyDef = requiredTechnologyDefs[j];
                        GUILayout.Label(" -> " + requiredTechnologyDef.Name);
                    }

                var unlocks = scienceConstructibleElement.GetUnlocksByTechnology();
                if (unlocks != null)
                    for (int j = 0; j < unlocks.Count; j++)
                    {
                        string unlockStr = "    + " + unlocks[j].Name;
                        GuiElement guiElement = Gui.GetGuiElement(unlocks[j].Name);
                        if (guiElement != null)
                        {
                            unlockStr = unlockStr + " (" + Gui.Localize(guiElement.Title) + ")";
                        }

                        GUILayout.Label(unlockStr);
                    }
            }

            // A 1-pixel-high full-width dark box used as a row separator.
            GUILayout.Box(string.Empty, DebugUIController.ContentSkin.GetStyle("DarkBox"), GUILayout.Height(1), GUILayout.ExpandWidth(true));
        }
    }

    /// <summary>
    /// Draws a link row with name, cost, colored state, Buy and Unlock, followed by a grey block of
    /// category, sources, targets, prerequisite resolution and whether the link is interactive.
    /// </summary>
    private void DrawLinkDefinition(TechnologyLinkDefinition linkDefinition)
    {
        string costStr = string.Empty;
        // Only interactive links have costs and a Buy button; for others the cost text stays
        // empty.
        InteractiveTechnologyLinkDefinition interactiveTechnologyLinkDefinition = linkDefinition as InteractiveTechnologyLinkDefinition;
        if (interactiveTechnologyLinkDefinition != null)
        {
            costStr = "(" + Gui.FormatCosts_UnityGUI(interactiveTechnologyLinkDefinition, this.empire) + ")";
        }

        GUILayout.BeginHorizontal();
        GUILayout.Label(string.Format("{0} {1}", linkDefinition.Name, costStr));
        GUILayout.FlexibleSpace();

        string colorStr = "white";
        var state = this.departmentOfScience.GetTechnologyLinkState(linkDefinition);
        switch (state)
        {
            case TechnologyLinkDefinition.State.NotAvailable:
                colorStr = "red";
                break;
            case TechnologyLinkDefinition.State.Available:
                colorStr = "cyan";
                break;
            case TechnologyLinkDefinition.State.Researched:
                colorStr = "green";
                break;
            // Any state other than the three handled ones throws here instead of being drawn.
            default:
                throw new ArgumentOutOfRangeException();
        }

        GUILayout.Label(string.Format("<color={1}>{0}</color>", state, colorStr));

        if (interactiveTechnologyLinkDefinition != null)
        {
            if (state != TechnologyLinkDefinition.State.Researched)
            {
                // Buy is hidden once the link is researched and greyed out unless it is Available;
                // it posts an interaction order rather than unlocking directly.
                GUI.enabled = state == TechnologyLinkDefinition.State.Available;
                if (GUILayout.Button("Buy"))
                {
                    Order order = new OrderInteractWithTechnologyLink(
                        this.empire.Index,
                        linkDefinition.Name);
                    this.empire.PlayerControllers.Client.PostOrder(order);
                }
            }
        }

        // Link Unlock calls the department directly instead of posting an order, and is disabled
        // once the link is researched.
        GUI.enabled = state != TechnologyLinkDefinition.State.Researched;
        if (GUILayout.Button("Unlock"))
        {
            this.departmentOfScience.UnlockTechnologyLink(linkDefinition, false);
        }
        GUI.enabled = true;

        GUILayout.EndHorizontal();

        // The placeholders are filled out of order: 3 is the sub-category, 0 and 1 are the
        // comma-joined source and target names, 4 is prerequisite resolution and 2 tells whether
        // the link is interactive.
        GUILayout.Label(string.Format("<color=grey>Category:{3}\nSources:{0}\nTargets:{1}\nPrerequisiteResolution:{4}, IsInteractive:{2}</color>", 
            string.Join(",", linkDefinition.SourceTechnologyReferences.Select(d => d.Name.ToString()).ToArray()),
            string.Join(",", linkDefinition.TargetTechnologyReferences.Select(d => d.Name.ToString()).ToArray()),
            linkDefinition is InteractiveTechnologyLinkDefinition,
            linkDefinition.SubCategory,
            linkDefinition.PrerequisiteResolution));
    }

    /// <summary>
    /// Returns the cached title or looks it up once. A miss with no GUI element caches whatever
    /// TryGetValue left in the variable, which can be null, so callers test with IsNullOrEmpty.
    /// </summary>
    private string GetTechLocalizedTitle(StaticString name)
    {
        string techLocalizedTitle = string.Empty;
        if (!this.localizedTitlesByName.TryGetValue(name, out techLocalizedTitle))
        {
            GuiElement guiElement = Gui.GetGuiElement(name);
            if (guiElement != null)
            {
                techLocalizedTitle = Gui.Localize(guiElement.Title);
            }

            // Names without a title are cached too, so repeated lookups of the same name stop
            // after the first.
            this.localizedTitlesByName.Add(name, techLocalizedTitle);
        }
        return techLocalizedTitle;
    }

    /// <summary>
    /// Clearing first drops scores of technologies that the department no longer reports; the new
    /// scores stay shown until S is pressed again.
    /// </summary>
    private void ComputeTechnologyHelperScores()
    {
        this.technologyHelperScoreByName.Clear();
        this.departmentOfScience.CalculateAllTechnologyHelperScores(this.technologyHelperScoreByName);
    }
}
