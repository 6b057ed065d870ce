/*
 * Debug window for editing the senators of the player's senate. BuildContext checks the active
 * player controller and its empire, then takes the domestic affairs department from
 * Gui.PlayerEmpire, caches its senate, and loads every PoliticsDefinition from the database; it
 * fails if any of these is missing or the list is empty. RenderWindowBody gives each senator a row
 * through RenderSenator, where support can be dragged or the senator removed. Below that, it
 * offers an Add button for each non-neutral politics that has no senator yet, raising the slot
 * count first when all slots are full.
 */
#region Using __________________
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
#endregion

public class DebugUIWindow_Senators : DebugUIWindow_Draggable
{
    #region Fields
    private UnityEngine.Vector2 scrollPosition;
    private Senate senate;
    /// <summary>
    /// All politics definitions, loaded at context build and scanned every frame to decide which
    /// Add buttons to show.
    /// </summary>
    private PoliticsDefinition[] politics;
    #endregion

    #region Construction
    public DebugUIWindow_Senators()
    {
    }
    #endregion

    #region Methods
    public override bool BuildContext()
    {
        if (!base.BuildContext())
        {
            return false;
        }

        var playerController = Services.GetService<IPlayerControllerRepositoryService>();
        if (playerController == null || playerController.ActivePlayerController == null)
        {
            return false;
        }

        var empire = (Empire)playerController.ActivePlayerController.Empire;
        if (empire == null)
        {
            return false;
        }

        DepartmentOfDomesticAffairs department = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
        if (department == null)
        {
            return false;
        }

        this.senate = department.Senate;
        if (this.senate == null)
        {
            return false;
        }

        IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(false);
        if (database == null)
        {
            return false;
        }

        // An empty array is rejected the same way as a missing database, so the window never opens
        // with no politics to offer.
        this.politics = database.GetValues();
        if (this.politics == null || this.politics.Length == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Awaken this instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // Default window size of 500 by 250 pixels.
        this.size = new UnityEngine.Vector2(500f, 250f);
    }

    /// <summary>
    /// Renders the window body.
    /// </summary>
    protected override void RenderWindowBody()
    {
        UnityEngine.GUI.skin = DebugUIController.ContentSkin;

        if (!this.IsPinned)
        {
            UnityEngine.Color guiColor = UnityEngine.GUI.color;
            UnityEngine.GUI.color = this.senate.Empire.Color;
            UnityEngine.GUILayout.Box(this.senate.Empire.Name, DebugUIController.ContentSkin.GetStyle("ClearBox"));
            UnityEngine.GUI.color = guiColor;
        }

        this.scrollPosition = UnityEngine.GUILayout.BeginScrollView(this.scrollPosition);

        // Each senator gets one row, drawn and handled by RenderSenator.
        for (int i = 0; i < this.senate.Senators.Count; i++)
        {
            Senator senator = this.senate.Senators[i];
            this.RenderSenator(senator);
        }

        UnityEngine.GUILayout.Space(20f);

        // Show new senator controls
        for (int i = 0; i < this.politics.Length; i++)
        {
            PoliticsDefinition politics = this.politics[i];
            // A politics is skipped if it is neutral or if any senator already holds it. As a
            // result, each politics shows at most one Add button, and that button disappears once
            // a senator of that politics exists.
            if (politics.IsNeutral || this.senate.Senators.Any(senator => senator.Politics == politics))
            {
                continue;
            }

            UnityEngine.GUILayout.BeginHorizontal();
            UnityEngine.GUILayout.Space(50f);
            UnityEngine.GUILayout.Label(Gui.Localize(Gui.GetTitle(politics.Name)), UnityEngine.GUILayout.Width(100f));
            if (UnityEngine.GUILayout.Button("Add", UnityEngine.GUILayout.Width(100f)))
            {
                // The slot count is read as a float. When the senators exactly fill it (for
                // example 4 senators in 4 slots), the base value is raised to 5 and the senate is
                // refreshed before the new senator is created.
                float senatorslots = this.senate.GetPropertyValue(SimulationProperties.Senate.NumberOfSenatorSlots);
                if (this.senate.Senators.Count == senatorslots)
                {
                    this.senate.SetPropertyBaseValue(SimulationProperties.Senate.NumberOfSenatorSlots, this.senate.SimulationObject.GetPropertyBaseValue(SimulationProperties.Senate.NumberOfSenatorSlots) + 1f);
                    this.senate.Refresh(false);
                }

                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                // The new senator gets a fresh GUID from the entity repository service.
                this.senate.CreateSenator(gameEntityRepositoryService.GenerateGUID(), politics, 1f, true);
            }
            UnityEngine.GUILayout.EndHorizontal();
        }

        UnityEngine.GUILayout.EndScrollView();

        UnityEngine.GUI.skin = null;
    }

    private void RenderSenator(Senator senator)
    {
        UnityEngine.GUILayout.BeginHorizontal();
        UnityEngine.GUILayout.Label("#" + senator.GUID, UnityEngine.GUILayout.Width(50f));
        UnityEngine.GUILayout.Label(Gui.Localize(Gui.GetTitle(senator.Politics.Name)), UnityEngine.GUILayout.Width(100f));
        UnityEngine.GUILayout.Label(Gui.Localize(Gui.GetTitle(senator.CurrentPoliticsSupportStatusDefinition.Name)), UnityEngine.GUILayout.Width(100f));
        float senatorSupport = senator.GetPropertyValue(SimulationProperties.Senator.Support);
        // Support is formatted with "#.00". A value of 0.5 shows as ".50" and a value of 0 shows
        // as ".00".
        UnityEngine.GUILayout.Label(senatorSupport.ToString("#.00"), UnityEngine.GUILayout.Width(50));
        // The slider is limited to the range 0 to 1, so any support set here stays within it.
        float newSenatorSupport = UnityEngine.GUILayout.HorizontalSlider(senatorSupport, 0, 1, UnityEngine.GUILayout.Width(100f));
        // Changes are written only when the slider moved by more than float.Epsilon. An untouched
        // slider therefore writes nothing and triggers no refresh.
        if (System.Math.Abs(newSenatorSupport - senatorSupport) > float.Epsilon)
        {
            // After the new base support is set, the senator refreshes first. The senate then
            // recomputes the politics support status and the prime senator before refreshing
            // itself, so it works from the senator's refreshed value.
            senator.SetPropertyBaseValue(SimulationProperties.Senator.Support, newSenatorSupport);
            senator.Refresh(false);
            this.senate.RefreshPoliticsSupportStatus();
            this.senate.UpdatePrimeSenator();
            this.senate.Refresh(false);
        }

        if (UnityEngine.GUILayout.Button("Kill", UnityEngine.GUILayout.Width(75f)))
        {
            // Kill removes the senator from the senate as soon as the button is clicked.
            this.senate.RemoveSenator(senator, true);
        }
        UnityEngine.GUILayout.EndHorizontal();
    }
    #endregion
}
