/*
 * Shows a debug window that lists every GovernmentDefinition in the database and lets a click
 * switch the player empire's senate to another government. BuildContext caches the senate, the
 * definition array and a parallel array of display names. RenderWindowBody finds the index of the
 * current definition each frame and calls SetGovernment only when the selection grid returns a
 * different index.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DebugUIWindow_Government : DebugUIWindow_Draggable
{
    private Senate senate;
    private GovernmentDefinition[] governments;
    private string[] governmentNames;

    #region DebugUIWindow_Data impl

    /// <summary>
    /// Attempt to build the context.
    /// </summary>
    /// <returns>True if the context was built, false otherwise.</returns>

    public override bool BuildContext()
    {
        if (!base.BuildContext()) return false;

        var playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null) return false;

        var playerEmpire = (Empire)playerControllerRepositoryService.ActivePlayerController.Empire;
        if (playerEmpire == null) return false;

        var domesticAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
        if (domesticAffairs == null) return false;
        this.senate = domesticAffairs.Senate;
        if (this.senate == null) return false;

        var database = Cyrotor.Unity.Framework.Databases.GetDatabase<GovernmentDefinition>(false);
        if (database == null) return false;

        this.governments = database.GetValues();
        if (this.governments == null) return false;

        // Names stay index-aligned with governments, so a grid index maps straight back to a
        // definition; for example "DemocracyGovernment" is shown as "Democracy", and every
        // occurrence of the word is removed.
        this.governmentNames = this.governments.Select(gov => gov.Name.ToString().Replace("Government", string.Empty)).ToArray();

        return true;
    }

    #endregion DebugUIWindow_Data impl

    #region DebugUIWindow impl

    /// <summary>
    /// Awake call from Unity
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.size = new Vector2(200f, 160f);
    }

    /// <summary>
    /// Render the window contents.
    /// </summary>
    protected override void RenderWindowBody()
    {
        GUI.skin = DebugUIController.ContentSkin;

        var currentGovernmentDefinition = this.senate.Government.Definition;
        var selected = 0;
        // If no definition matches, selected ends equal to Length, so no button is highlighted and
        // any click counts as a change.
        for (selected = 0; selected < this.governments.Length; selected++)
        {
            if (this.governments[selected] == currentGovernmentDefinition)
            {
                break;
            }
        }

        // With one column the grid is a vertical list; it returns the passed index unless a
        // different button was clicked this frame.
        var select = GUILayout.SelectionGrid(selected, this.governmentNames, 1);
        if (select != selected)
        {
            // The switch happens inside the GUI pass, so the next frame's lookup finds the new
            // definition and highlights it.
            this.senate.SetGovernment(this.governments[select], null, true);
        }

        GUI.skin = null;
    }
    #endregion DebugUIWindow impl
}
