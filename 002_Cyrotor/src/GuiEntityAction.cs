/*
 * Wraps an entity action definition for the interface, with a category given by the caller and an
 * optional description that replaces the base one, even when that description is null. It does not
 * require a valid gui element, and it reads the associated politics name only when the element is
 * an action element. Final costs are formatted by looking the action up again, by name, in the
 * definition database.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class GuiEntityAction : GuiUnlock, IFinalCostsProvider, IPoliticalImpactProvider
{
    private GuiEntityAction.ActionCategory actionCategory;

    private string description;

    public GuiEntityAction(EntityActionDefinition entityActionDefinition, GuiEntityAction.ActionCategory category, string description = null) : base(entityActionDefinition)
    {
        this.EntityActionDefinition = entityActionDefinition;
        this.actionCategory = category;
        this.description = description;
    }

    public override bool EnforceValidGuiElement
    {
        get { return false; }
    }

    public EntityActionDefinition EntityActionDefinition { get; private set; }

    public EntityActionGuiElement EntityActionGuiElement
    {
        // Null when the element is not an EntityActionGuiElement; ImpactedPoliticsName then gives
        // the default value.
        get { return this.guiElement as EntityActionGuiElement; }
    }

    public override string Category
    {
        // The category text is the enum member's name, such as "CategoryFleetAction".
        get { return this.actionCategory.ToString(); }
    }

    public override string Description
    {
        get { return this.description; }
    }

    public StaticString ImpactedPoliticsName
    {
        get
        {
            EntityActionGuiElement entityActionGuiElement = this.EntityActionGuiElement;
            if (entityActionGuiElement == null)
            {
                return default(StaticString);
            }

            return entityActionGuiElement.AssociatedPoliticsName;
        }
    }

    public virtual string GetFinalCostsString(ICostResolutionContext costResolutionContext)
    {
        IDatabase<EntityActionDefinition> database = Databases.GetDatabase<EntityActionDefinition>(false);
        Gui.AssertNotNull(database);
        EntityActionDefinition entityActionDefinition;
        // An action missing from the database yields an empty cost string instead of an error.
        if (!database.TryGetValue(this.Name, out entityActionDefinition))
        {
            return string.Empty;
        }

        // Costs are formatted from the database copy of the definition, with the given resolution
        // context and a multiplier of 1.
        return Gui.FormatCosts(entityActionDefinition, costResolutionContext, null, null, 1f);
    }

    public enum ActionCategory
    {
        CategoryFleetAction,
        CategoryEmpireAction
    }
}
