/// <summary>
/// Shows the resources text from a target implementing IResourcesProvider, arranging children after
/// writing it.
/// </summary>
public class PanelFeatureResources : GuiPanelFeature
{
    public AgePrimitiveLabel ResourcesLabel;

    public PanelFeatureResources()
    {
    }

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        IResourcesProvider resourcesProvider = this.target as IResourcesProvider;
        if (resourcesProvider == null)
        {
            // A non-null target lacking the interface hides the panel without an error, unlike a
            // null target, which fails.
            base.AgeTransform.Visible = false;
            return;
        }
        this.ResourcesLabel.Text = resourcesProvider.ResourcesToString;
        base.AgeTransform.ArrangeChildren(false);
    }
}
