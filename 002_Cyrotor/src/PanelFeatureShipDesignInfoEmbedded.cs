/*
 * Shows a compact summary of one ship design: its image, role and size icons, full title and five
 * stats, all read from a target implementing IShipInfoProvider.
 */
using UnityEngine;

public class PanelFeatureShipDesignInfoEmbedded : GuiPanelFeature
{
    /// <summary>
    /// Header attributes only group these fields in the Unity inspector.
    /// </summary>
    [Header("Ship Item")]
    public AgePrimitiveImage ShipImage;

    public AgePrimitiveImage ShipRoleIcon;

    public AgePrimitiveLabel ShipTitle;

    [Header("Ship Stats")]
    public AgePrimitiveImage ShipSizeIcon;

    public AgePrimitiveLabel ShipMovementPointsLabel;

    public AgePrimitiveLabel ShipCommandPointsLabel;

    public AgePrimitiveLabel ShipManpowerLabel;

    public AgePrimitiveLabel ShipOffensivePowerLabel;

    public AgePrimitiveLabel ShipDefensivePowerLabel;

    public PanelFeatureShipDesignInfoEmbedded()
    {
    }

    /// <summary>
    /// A null target, or one without IShipInfoProvider, fails and hides. Otherwise every field is
    /// written with no visibility checks, so each referenced component must be assigned.
    /// </summary>
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        IShipInfoProvider shipInfoProvider = this.target as IShipInfoProvider;
        if (shipInfoProvider == null)
        {
            this.FailAndHide("Target is not a IShipInfoProvider.", new object[0]);
            return;
        }
        this.ShipImage.Image = shipInfoProvider.GetImage(Gui.ImageSize.Small);
        this.ShipRoleIcon.Image = Gui.GetTexture(shipInfoProvider.Role, Gui.ImageSize.Small, null);
        this.ShipTitle.Text = shipInfoProvider.GetFullTitle(this.ShipTitle, false);
        this.ShipSizeIcon.Image = Gui.GetTexture(shipInfoProvider.Size, Gui.ImageSize.Small, null);
        // Stats here pass true as the second argument. PanelFeatureShipInfo passes false for its
        // stat labels and uses different stat keys for movement and manpower.
        this.ShipMovementPointsLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatMaximumMovement, true);
        this.ShipCommandPointsLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatCommandPoints, true);
        this.ShipManpowerLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatMaximumManpower, true);
        this.ShipOffensivePowerLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatOffensiveMilitaryPower, true);
        this.ShipDefensivePowerLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatDefensiveMilitaryPower, true);
    }
}
