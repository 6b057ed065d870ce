/*
 * Debug window for the active player's senate. BuildContext walks from the player controller
 * service to the active empire and then to its domestic affairs senate, returning false if any
 * link is missing, so the draw methods can use the cached empire and senate without checks.
 * RenderWindowBody draws an optional empire banner, an election section with the next election
 * turn and a button that forces anticipated elections, and a scrollable list of star-system
 * councils whose toggles switch each system's representative debug display. The GUI is
 * immediate-mode and redrawn every frame, so a button's effect is applied in the same pass that
 * detects the click.
 */
#region Using __________________

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
#endregion

public class DebugUIWindow_Senate : DebugUIWindow_Draggable
{
    #region Fields
    /// <summary>
    /// Scroll offset for the representatives list. It is kept in a field because BeginScrollView
    /// returns the updated position each frame and needs it passed back next time.
    /// </summary>
    private UnityEngine.Vector2 representativesScrollPosition;
    private Empire empire;
    private Senate senate;
    #endregion

    #region Construction
    public DebugUIWindow_Senate()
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

        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
        {
            return false;
        }

        this.empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        if (this.empire == null)
        {
            return false;
        }

        // The senate comes from the empire's domestic affairs department. A null senate makes the
        // context fail, so the draw methods never see it as null.
        this.senate = this.empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
        if (this.senate == null)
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

        // Default window size of 300 by 400 pixels, set after the base awake runs.
        this.size = new UnityEngine.Vector2(300f, 400f);
    }

    /// <summary>
    /// Renders the window body.
    /// </summary>
    protected override void RenderWindowBody()
    {
        UnityEngine.GUI.skin = DebugUIController.ContentSkin;

        // The banner naming the empire is shown only when the window is not pinned. The previous
        // GUI color is saved and restored so that later widgets are not tinted with the empire
        // color.
        if (!this.IsPinned)
        {
            UnityEngine.Color guiColor = UnityEngine.GUI.color;
            UnityEngine.GUI.color = this.empire.Color;
            UnityEngine.GUILayout.Box(this.empire.Name, DebugUIController.ContentSkin.GetStyle("ClearBox"));
            UnityEngine.GUI.color = guiColor;
        }

        UnityEngine.GUILayout.Box("Election Management", DebugUIController.ContentSkin.GetStyle("Title"), new UnityEngine.GUILayoutOption[] { UnityEngine.GUILayout.ExpandWidth(true) });
        this.DrawElectionManagement();

        UnityEngine.GUILayout.Box("Local Representatives", DebugUIController.ContentSkin.GetStyle("Title"), new UnityEngine.GUILayoutOption[] { UnityEngine.GUILayout.ExpandWidth(true) });
        this.DrawRepresentatives();

        // Setting the skin back to null returns later GUI code to Unity's default skin.
        UnityEngine.GUI.skin = null;
    }

    private void DrawElectionManagement()
    {
        UnityEngine.GUILayout.BeginHorizontal();
        UnityEngine.GUILayout.Label("Next Election Turn", UnityEngine.GUILayout.Width(150));
        // Disabling the GUI around the text field makes the turn read-only. GUI.enabled is
        // restored right after so that the button next to it stays clickable.
        UnityEngine.GUI.enabled = false;
        // The shown value is the stored turn plus one. For example, a stored turn of 9 is
        // displayed as 10.
        UnityEngine.GUILayout.TextField((this.senate.GetNextElectionInfo().Turn + 1).ToString(), UnityEngine.GUILayout.Width(50));
        UnityEngine.GUI.enabled = true;

        if (UnityEngine.GUILayout.Button("SetThisTurn"))
        {
            IGameService gameService = Services.GetService<IGameService>();
            // The click only raises the senate's ForceAnticipatedElectionsAsap flag. The window
            // does not run the election itself.
            this.empire.GetAgency<DepartmentOfDomesticAffairs>().Senate.ForceAnticipatedElectionsAsap = true;
        }

        UnityEngine.GUILayout.EndHorizontal();
        // The election's processing state is read again every frame, so this label follows the
        // state as it changes.
        UnityEngine.GUILayout.Label(string.Format("ElectionProcessingState: {0}", this.empire.GetAgency<DepartmentOfDomesticAffairs>().Election.CurrentElectionProcessingState));
    }

    private void DrawRepresentatives()
    {
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs = this.empire.GetAgency<DepartmentOfDomesticAffairs>();

        UnityEngine.GUILayout.BeginHorizontal();
        // The + and - buttons set the debug flag on every council owner at once. This includes
        // owners that get no row in the list below.
        if (UnityEngine.GUILayout.Button("+", UnityEngine.GUILayout.Width(24f)))
        {
            foreach (ICouncilOwner councilOwner in departmentOfDomesticAffairs.CouncilOwners)
            {
                councilOwner.DebugDisplayRepresentatives = true;
            }
        }

        if (UnityEngine.GUILayout.Button("-", UnityEngine.GUILayout.Width(24f)))
        {
            foreach (ICouncilOwner councilOwner in departmentOfDomesticAffairs.CouncilOwners)
            {
                councilOwner.DebugDisplayRepresentatives = false;
            }
        }

        UnityEngine.GUILayout.EndHorizontal();

        this.representativesScrollPosition = UnityEngine.GUILayout.BeginScrollView(this.representativesScrollPosition);
        foreach (Council council in departmentOfDomesticAffairs.Councils)
        {
            // Only councils owned by a colonized star system get a row; councils with any other
            // kind of owner are skipped.
            ColonizedStarSystem starSystem = council.Owner as ColonizedStarSystem;
            if (starSystem == null)
            {
                continue;
            }

            // A council with no representatives gets a greyed-out toggle. GUI.enabled is reset
            // after each row so the disabled state does not carry over to the next one.
            if (council.RepresentativesCount == 0)
            {
                UnityEngine.GUI.enabled = false;
            }

            // The label reads like "Name (3)" for a system with three representatives. The
            // toggle's result is written straight back to the system's debug flag.
            starSystem.DebugDisplayRepresentatives = UnityEngine.GUILayout.Toggle(starSystem.DebugDisplayRepresentatives, string.Format("{0} ({1})", starSystem.LocalizedName, council.RepresentativesCount));
            UnityEngine.GUI.enabled = true;
        }

        UnityEngine.GUILayout.EndScrollView();
    }
    #endregion
}
