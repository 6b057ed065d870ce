/*
 * Debug window that shows survey controls in a disabled state. BuildContext resolves the active
 * player's empire and its domestic affairs department, then stores the department's senate, which
 * is used only when formatting a cost. RenderWindowBody draws a "NO LONGER SUPPORTED" banner,
 * then, with the GUI disabled, the empire banner, a blur and cost line built from zero values, and
 * Approximate and Accurate buttons whose handlers only log an error.
 */
#region Using __________________
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
#endregion

public class DebugUIWindow_Survey : DebugUIWindow_Draggable
{
    #region Fields
    private Empire empire;
    #endregion

    #region Construction
    public DebugUIWindow_Survey()
    {
    }
    #endregion

    #region Properties
    private Senate Senate { get; set; }
    #endregion

    #region Methods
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

        DepartmentOfDomesticAffairs domesticAffairs = this.empire.GetAgency<DepartmentOfDomesticAffairs>();
        if (domesticAffairs == null)
        {
            return false;
        }

        // Unlike the earlier steps, a null senate is not rejected here. It is only passed on to
        // the cost formatter.
        this.Senate = domesticAffairs.Senate;
        return true;
    }

    /// <summary>
    /// Awaken this instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        this.size = new UnityEngine.Vector2(350f, 300f);
    }

    /// <summary>
    /// Renders the window body.
    /// </summary>
    protected override void RenderWindowBody()
    {
        UnityEngine.GUI.skin = DebugUIController.ContentSkin;
        UnityEngine.Color guiColor = UnityEngine.GUI.color;

        // The banner uses a fixed tint, and the saved color is restored right after it.
        UnityEngine.GUI.color = new UnityEngine.Color(0.75f, 1f, 0f);
        UnityEngine.GUILayout.Box("NO LONGER SUPPORTED", DebugUIController.ContentSkin.GetStyle("ClearBox"));
        UnityEngine.GUI.color = guiColor;

        // GUI.enabled stays false until the end of the method, so every widget below is greyed out
        // and cannot be clicked.
        UnityEngine.GUI.enabled = false;

        if (!this.IsPinned)
        {
            UnityEngine.GUI.color = this.empire.Color;
            UnityEngine.GUILayout.Box(this.empire.Name, DebugUIController.ContentSkin.GetStyle("ClearBox"));
            UnityEngine.GUI.color = guiColor;
        }

        float radius = 0f;
        float cost = 0f;
        // The cost uses EmpireMoney with an amount of zero, and the radius is also zero, so the
        // line shows "Blur=0.00" next to a zero-amount money cost.
        ICost anticipatedCost = new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpireMoney, cost, true, false);
        UnityEngine.GUILayout.BeginHorizontal();
        UnityEngine.GUILayout.Label(string.Format("Blur={0:0.00}, Cost={1}", radius, Gui.FormatCost_UnityGUI(anticipatedCost, this.Senate, null)));
        if (UnityEngine.GUILayout.Button(string.Format("Approximate", radius)))
        {
            Diagnostics.LogError(Diagnostics.Flags.Simulation, "No longer supported.");
        }

        if (UnityEngine.GUILayout.Button("Accurate"))
        {
            Diagnostics.LogError(Diagnostics.Flags.Simulation, "No longer supported.");
        }

        UnityEngine.GUILayout.EndHorizontal();

        // GUI.enabled is turned back on so that GUI code drawn after this window is not left
        // disabled.
        UnityEngine.GUI.enabled = true;
    }
    #endregion
}
