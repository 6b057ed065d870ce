/*
 * Builds up to six embedded ship design sub-features from a target implementing
 * IShipDesignInfoListProvider. Each definition name is looked up in the ship design repository
 * service and wrapped in a GuiShipDesign. It is then queued in subPanelFeaturesParams with the
 * ShipDesignInfoEmbedded description, its name and the shared context.
 */
using Cyrotor.Unity.Framework;

public class PanelFeatureShipDesignInfoList : GuiPanelFeatureContainer
{
    public const int MaxDisplayedSubPanelFeature = 6;

    public PanelFeatureShipDesignInfoList()
    {
    }

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        // Cleared before any check, so a failed or hidden bind leaves no entries from a previous
        // target.
        this.subPanelFeaturesParams.Clear();
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        if (context == null)
        {
            this.FailAndHide("Context is null.", new object[0]);
            return;
        }
        IShipDesignInfoListProvider shipDesignInfoListProvider = target as IShipDesignInfoListProvider;
        if (shipDesignInfoListProvider == null)
        {
            this.FailAndHide("Target '{0}' is not a IGarrisonsListProvider.", new object[] { this.target });
            return;
        }
        // An empty definitions array hides the panel.
        if (shipDesignInfoListProvider.ShipDesignDefinitions.Length == 0)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        IShipDesignRepositoryService shipDesignRepositoryService = Services.GetService<IShipDesignRepositoryService>();
        int count = 0;
        for (int i = 0; i < shipDesignInfoListProvider.ShipDesignDefinitions.Length; i++)
        {
            ShipDesign shipDesign = null;
            if (!shipDesignRepositoryService.TryGetValue(shipDesignInfoListProvider.ShipDesignDefinitions[i].Name, out shipDesign))
            {
                // Names not found in the repository are skipped and don't count toward the limit.
                continue;
            }
            GuiShipDesign guiShipDesign = new GuiShipDesign(shipDesign);
            // Once six entries are queued the method returns; with 8 found designs, only the first
            // 6 are added.
            if (count >= 6)
            {
                return;
            }
            else
            {
                this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue("ShipDesignInfoEmbedded"), (string)guiShipDesign.Name, guiShipDesign, this.context));
                count++;
            }
        }
        // Hides when every definition was skipped.
        if (count == 0)
        {
            base.AgeTransform.Visible = false;
        }
    }
}
