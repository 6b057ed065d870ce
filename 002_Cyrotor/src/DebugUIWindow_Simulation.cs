/*
 * Debug window for browsing an empire's simulation object. BuildContext creates one
 * SimulationObjectGUILayoutDebugger and caches the current Game, failing if the game or its
 * Empires array is missing. RenderWindowBody draws a row of empire buttons that select the empire
 * to inspect, plus a filter field whose text is parsed into a filter mode and lower-case tokens.
 * It then shows a scroll view in which the debugger draws the chosen empire's simulation object
 * with that filter. The filter is parsed again only when its text changes; the mode and tokens are
 * kept in fields between frames.
 */
#region Using __________________
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
#endregion

public class DebugUIWindow_Simulation : DebugUIWindow_Draggable
{
    #region Fields
    private SimulationObjectGUILayoutDebugger.FilterMode filterMode;
    private SimulationObjectGUILayoutDebugger simulationLayout;
    private UnityEngine.Vector2 scrollPosition = UnityEngine.Vector2.zero;
    /// <summary>
    /// Cached game whose Empires array supplies the selector buttons.
    /// </summary>
    private Game game;
    /// <summary>
    /// The empire being inspected. When it is null, the filter field is hidden and a prompt
    /// replaces the debugger view.
    /// </summary>
    private Empire empire;
    /// <summary>
    /// The last filter text seen, compared every frame to detect edits.
    /// </summary>
    private string filterText;
    private string[] filterTokens;
    #endregion

    #region Construction
    public DebugUIWindow_Simulation()
    {
    }
    #endregion

    #region Public Methods
    public override bool BuildContext()
    {
        if (!base.BuildContext())
        {
            return false;
        }

        if (this.simulationLayout == null)
        {
            // The debugger is created only on the first build, so later context builds reuse the
            // same instance.
            this.simulationLayout = new SimulationObjectGUILayoutDebugger(true);
        }

        IGameService gameService = Services.GetService<IGameService>();
        if (gameService == null)
        {
            return false;
        }

        this.game = gameService.Game as Game;
        if (this.game == null)
        {
            return false;
        }

        if (this.game.Empires == null)
        {
            return false;
        }

        return true;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Awaken this instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // Default window size of 600 by 600 pixels.
        this.size = new UnityEngine.Vector2(600f, 600f);
    }

    /// <summary>
    /// Renders the window body.
    /// </summary>
    protected override void RenderWindowBody()
    {
        UnityEngine.GUI.skin = DebugUIController.ContentSkin;

        UnityEngine.Color guiColor = UnityEngine.GUI.color;

        UnityEngine.GUILayout.BeginHorizontal();
        for (int i = 0; i < this.game.Empires.Length; i++)
        {
            Empire empire = this.game.Empires[i];
            // Each empire's entry is tinted with its own color. The selected empire is drawn as a
            // plain box instead of a button, so it cannot be selected again.
            UnityEngine.GUI.color = empire.Color;

            if (empire == this.empire)
            {
                UnityEngine.GUILayout.Box(empire.ToString(), DebugUIController.ContentSkin.GetStyle("ClearBox"));
            }
            else if (UnityEngine.GUILayout.Button(empire.ToString()))
            {
                this.empire = empire;
            }
        }

        // The None button clears the selection. The saved GUI color is restored after the row so
        // that the widgets below are not tinted.
        UnityEngine.GUI.color = UnityEngine.Color.grey;
        if (UnityEngine.GUILayout.Button("None", UnityEngine.GUILayout.Width(75f)))
        {
            this.empire = null;
        }

        UnityEngine.GUILayout.EndHorizontal();

        UnityEngine.GUI.color = guiColor;

        string hexagonFilter = string.Empty;
        if (this.empire != null)
        {
            UnityEngine.GUILayout.BeginHorizontal();
            UnityEngine.GUILayout.Label("Filter", UnityEngine.GUILayout.Width(50f));
            hexagonFilter = UnityEngine.GUILayout.TextField(this.filterText ?? string.Empty);
            UnityEngine.GUILayout.Label("/t: Tags  /p: Property  /n: Name", UnityEngine.GUILayout.Width(200f));
            UnityEngine.GUILayout.EndHorizontal();
        }
        else
        {
            // With no empire selected the field is not drawn and the stored text is reused. The
            // change check below then finds no difference, and the previously parsed filter is
            // kept.
            hexagonFilter = this.filterText;
        }

        // Parsing runs only when the text differs from the stored text.
        if (hexagonFilter != this.filterText)
        {
            this.filterText = hexagonFilter;

            string filterQuery = string.Empty;

            // Empty text turns filtering off and clears the tokens.
            if (string.IsNullOrEmpty(this.filterText))
            {
                this.filterMode = SimulationObjectGUILayoutDebugger.FilterMode.None;
                this.filterTokens = null;
            }
            else
            {
                // A leading slash picks the mode from the next character, ignoring case: t for
                // tags, p for property, n for name. A lone slash or any other character gives
                // Invalid. For example, "/pHealth" gives mode Property and the query "Health".
                if (this.filterText.StartsWith("/"))
                {
                    if (this.filterText.Length == 1)
                    {
                        this.filterMode = SimulationObjectGUILayoutDebugger.FilterMode.Invalid;
                    }
                    else
                    {
                        char c = this.filterText[1];
                        if (c == 't' || c == 'T')
                        {
                            this.filterMode = SimulationObjectGUILayoutDebugger.FilterMode.Tags;
                        }
                        else if (c == 'p' || c == 'P')
                        {
                            this.filterMode = SimulationObjectGUILayoutDebugger.FilterMode.Property;
                        }
                        else if (c == 'n' || c == 'N')
                        {
                            this.filterMode = SimulationObjectGUILayoutDebugger.FilterMode.Name;
                        }
                        else
                        {
                            this.filterMode = SimulationObjectGUILayoutDebugger.FilterMode.Invalid;
                        }
                    }

                    // The first two characters are dropped only for a valid mode. An invalid mode
                    // leaves the query empty, so the tokens become a single empty string.
                    if (this.filterMode != SimulationObjectGUILayoutDebugger.FilterMode.Invalid)
                    {
                        filterQuery = this.filterText.Substring(2);
                    }
                }
                else
                {
                    // Text without a leading slash filters by tags, using the whole text as the
                    // query.
                    this.filterMode = SimulationObjectGUILayoutDebugger.FilterMode.Tags;
                    filterQuery = this.filterText;
                }

                // Double spaces are collapsed once, then the query is lower-cased and split on
                // spaces. "Food  Gold" becomes the tokens "food" and "gold", while a run of three
                // spaces still leaves one empty token.
                this.filterTokens = filterQuery.Replace("  ", " ").ToLower().Split(' ');

                for (int i = 0; i < this.filterTokens.Length; i++)
                {
                    this.filterTokens[i] = this.filterTokens[i];
                }
            }
        }

        this.scrollPosition = UnityEngine.GUILayout.BeginScrollView(this.scrollPosition);
        if (this.empire != null)
        {
            // The debugger receives the simulation object, the empire color, the mode and the
            // tokens every frame. The tokens are null when filtering is off.
            this.simulationLayout.OnGUI(this.empire.SimulationObject, this.empire.Color, this.filterMode, this.filterTokens);
        }
        else
        {
            UnityEngine.GUILayout.Label("Select an empire.");
        }

        UnityEngine.GUILayout.EndScrollView();

        UnityEngine.GUI.skin = null;
    }
    #endregion
}
