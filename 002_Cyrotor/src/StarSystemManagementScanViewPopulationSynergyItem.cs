/*
 * Shows a population and resource pair: the population's small image next to the resource's small
 * texture, tinted with that resource's colour.
 */
using Cyrotor;

public class StarSystemManagementScanViewPopulationSynergyItem : GuiBehaviour
{
    public void Refresh(GuiPopulationDefinition guiPopulation, StaticString resource)
    {
        this.AffinityIcon.Image = guiPopulation.GetImage(Gui.ImageSize.Small);
        this.FidsiIcon.Image = Gui.GetTexture(resource, Gui.ImageSize.Small, null);
        this.FidsiIcon.TintColor = Gui.GetColor(resource, false);
    }

    public AgePrimitiveImage AffinityIcon;

    public AgePrimitiveImage FidsiIcon;
}
