/*
 * Adds a toggled flag, fixed at construction, to an entity action wrapper; everything else is
 * inherited.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiEntityActionToggle : GuiEntityAction
{
    public GuiEntityActionToggle(EntityActionDefinition entityActionDefinition, GuiEntityAction.ActionCategory category, bool toggled, string description = null) : base(entityActionDefinition, category, description)
    {
        this.IsToggled = toggled;
    }

    public bool IsToggled { get; private set; }
}
