/*
 * Binds a toggle to an election action definition, showing its title, its cost for the given
 * empire and a tooltip, and forwards toggle clicks to a client object.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ElectionActionToggle : GuiBehaviour
{
    #region Members
    public AgeControlToggle Toggle;
    public AgePrimitiveLabel TitleLabel;
    public AgePrimitiveLabel CostLabel;
    public AgeTooltip Tooltip;
    #endregion

    #region Fields
    private GameObject client;
    #endregion

    #region Properties
    public ElectionActionDefinition ElectionActionDefinition { get; private set; }
    #endregion

    #region Methods
    public void Bind(ElectionActionDefinition electionActionDefinition, Empire empire, GameObject client)
    {
        this.ElectionActionDefinition = electionActionDefinition;
        this.client = client;
        // The title and tooltip come from the GUI wrapper looked up by the definition's name.
        GuiElectionAction guiElectionAction = Gui.GuiWrapperProviderService.GetGuiElectionAction(this.ElectionActionDefinition.Name);
        this.TitleLabel.Text = guiElectionAction.Title;
        // Actions in the read-only no-action category show no cost, and their cost is not
        // formatted.
        this.CostLabel.Visible = (electionActionDefinition.Category != ElectionActionDefinition.ReadOnlyNoActionCategory);
        if (this.CostLabel.Visible)
        {
            this.CostLabel.Text = Gui.FormatCosts(this.ElectionActionDefinition, empire, null, null, 1f);
        }

        this.Tooltip.Class = guiElectionAction.TooltipClass;
        this.Tooltip.Content = guiElectionAction.Name;
        this.Tooltip.Target = guiElectionAction;
    }

    public void Unbind()
    {
        this.ElectionActionDefinition = null;
        this.client = null;
    }
    #endregion

    #region Callbacks
    private void OnToggleCb(GameObject obj = null)
    {
        if (this.client != null)
        {
            // Unity's SendMessage calls OnToggleAction on the client's components with this toggle
            // as argument; after Unbind the client is null and clicks are ignored.
            this.client.SendMessage("OnToggleAction", this);
        }
    }
    #endregion
}
