/*
 * Fills a detailed ship information panel from a target implementing IShipInfoProvider. Bind first
 * sets the optional information groups (role, size, level with experience, automated cargo,
 * probes) and arranges that table. It then writes the plain stat labels, the fighter and bomber
 * counts, and the offensive and defensive balance gauges, before arranging the whole panel. Each
 * optional group is shown only when the provider has a value for it, so the table's layout depends
 * on the data. Every refresh writes labels directly, so all referenced components need to be
 * assigned.
 */
using Cyrotor;
using Cyrotor.Extensions;

public class PanelFeatureShipInfo : GuiPanelFeature
{
    /// <summary>
    /// Holds the optional information groups; it is arranged right after RefreshShipInformation
    /// sets their visibility.
    /// </summary>
    public AgeTransform ShipInformationTable;

    public AgeTransform ShipRoleGroup;

    public AgePrimitiveImage ShipRoleIcon;

    public AgePrimitiveLabel ShipRoleLabel;

    public AgeTransform ShipSizeGroup;

    public AgePrimitiveImage ShipSizeIcon;

    public AgePrimitiveLabel ShipSizeLabel;

    public AgeTransform ShipLevelGroup;

    public AgePrimitiveImage ShipLevelIcon;

    public AgePrimitiveLabel ShipLevelLabel;

    public AgeTransform ShipExperienceGroup;

    public ProgressGauge ShipExperienceGauge;

    public AgePrimitiveLabel ShipExperienceValue;

    public AgeTransform AutomatedShipCargoGroup;

    public AgePrimitiveLabel AutomatedShipCargoLabel;

    public AgeTransform ShipProbeGroup;

    public AgePrimitiveLabel ShipProbeValue;

    public AgePrimitiveLabel HealthLabel;

    public AgePrimitiveLabel ManpowerLabel;

    public AgePrimitiveLabel MovementPointsLabel;

    public AgePrimitiveLabel CommandPointsLabel;

    public AgeTransform FighterBomberGroup;

    public AgePrimitiveLabel FighterLabel;

    public AgePrimitiveLabel BomberLabel;

    public AgePrimitiveLabel OffensivePowerLabel;

    public AgePrimitiveLabel DefensivePowerLabel;

    /// <summary>
    /// Splits offensive power into kinetic-plus-missile and laser-plus-beam shares.
    /// </summary>
    public RepartitionHorizontalGauge OffensiveBalanceGauge;

    /// <summary>
    /// Splits defensive absorption into plating and shield shares.
    /// </summary>
    public RepartitionHorizontalGauge DefensiveBalanceGauge;

    public PanelFeatureShipInfo()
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
        // A null target, or one without IShipInfoProvider, fails and hides before any refresh
        // runs.
        IShipInfoProvider shipInfoProvider = this.target as IShipInfoProvider;
        if (shipInfoProvider == null)
        {
            this.FailAndHide("Target is not a IShipInfoProvider.", new object[0]);
            return;
        }
        this.RefreshShipInformation(shipInfoProvider);
        // Arranged before the outer panel, so its size reflects the groups just shown or hidden.
        this.ShipInformationTable.ArrangeChildren(false);
        this.RefreshSimpleStats(shipInfoProvider);
        this.RefreshFighterBomber(shipInfoProvider);
        this.RefreshPowerBalanceGauge(shipInfoProvider);
        base.AgeTransform.ArrangeChildren(false);
    }

    /// <summary>
    /// Writes both unit counts as whole numbers and shows the group if either count exceeds
    /// float.Epsilon, so two zero counts hide it.
    /// </summary>
    private void RefreshFighterBomber(IShipInfoProvider shipInfoProvider)
    {
        float fighterUnitsCount = shipInfoProvider.FighterUnitsCount;
        float bomberUnitsCount = shipInfoProvider.BomberUnitsCount;
        this.FighterLabel.Text = fighterUnitsCount.ToString(0, false, false);
        this.BomberLabel.Text = bomberUnitsCount.ToString(0, false, false);
        this.FighterBomberGroup.Visible = (fighterUnitsCount > float.Epsilon ? true : bomberUnitsCount > float.Epsilon);
    }

    /// <summary>
    /// Each gauge gets a total followed by its two parts: kinetic 10, missile 5, laser 3 and beam 2
    /// give a total of 20 split into 15 and 5.
    /// </summary>
    private void RefreshPowerBalanceGauge(IShipInfoProvider shipInfoProvider)
    {
        float kineticPower = shipInfoProvider.KineticPower + shipInfoProvider.MissilePower;
        float laserPower = shipInfoProvider.LaserPower + shipInfoProvider.BeamPower;
        float totalPower = kineticPower + laserPower;
        this.OffensiveBalanceGauge.Refresh(totalPower, kineticPower, laserPower);
        // Named platingAbsorption but holds plating plus shield, which is the defensive total
        // passed first.
        float platingAbsorption = shipInfoProvider.PlatingAbsorption + shipInfoProvider.ShieldAbsorption;
        this.DefensiveBalanceGauge.Refresh(platingAbsorption, shipInfoProvider.PlatingAbsorption, shipInfoProvider.ShieldAbsorption);
    }

    /// <summary>
    /// Each optional group is shown with icon and title only when its key is non-empty; the
    /// experience group follows the level group.
    /// </summary>
    private void RefreshShipInformation(IShipInfoProvider shipInfoProvider)
    {
        if (!StaticString.IsNullOrEmpty(shipInfoProvider.Role))
        {
            this.ShipRoleGroup.Visible = true;
            this.ShipRoleIcon.Image = Gui.GetTexture(shipInfoProvider.Role, Gui.ImageSize.Small, null);
            this.ShipRoleLabel.Text = Gui.GetTitle(shipInfoProvider.Role);
        }
        else
        {
            this.ShipRoleGroup.Visible = false;
        }
        if (!StaticString.IsNullOrEmpty(shipInfoProvider.Size))
        {
            this.ShipSizeGroup.Visible = true;
            this.ShipSizeIcon.Image = Gui.GetTexture(shipInfoProvider.Size, Gui.ImageSize.Small, null);
            this.ShipSizeLabel.Text = Gui.GetTitle(shipInfoProvider.Size);
        }
        else
        {
            this.ShipSizeGroup.Visible = false;
        }
        if (!StaticString.IsNullOrEmpty(shipInfoProvider.Level))
        {
            this.ShipLevelGroup.Visible = true;
            this.ShipLevelIcon.Image = Gui.GetTexture(shipInfoProvider.Level, Gui.ImageSize.Small, null);
            this.ShipLevelLabel.Text = Gui.GetTitle(shipInfoProvider.Level);
            this.ShipExperienceGroup.Visible = true;
            float currentExperience = shipInfoProvider.CurrentExperience;
            float nextLevelExperience = shipInfoProvider.NextLevelExperience;
            float experiencePerTurn = shipInfoProvider.ExperiencePerTurn;
            // The gauge runs from 0 to the next-level threshold, with the current experience and
            // the per-turn gain.
            this.ShipExperienceGauge.Refresh(0f, nextLevelExperience, currentExperience, experiencePerTurn);
            // Current experience rounds down and the threshold rounds up, so 12.7 of 30.2 shows
            // "12/31".
            this.ShipExperienceValue.Text = string.Format("{0}/{1}", global::UnityEngine.Mathf.Floor(currentExperience).ToString(0, false, false), global::UnityEngine.Mathf.Ceil(nextLevelExperience).ToString(0, false, false));
        }
        else
        {
            this.ShipLevelGroup.Visible = false;
            this.ShipExperienceGroup.Visible = false;
        }
        // Cargo text is shown as given, and its group is hidden when the text is null or empty.
        string automatedShipCargo = shipInfoProvider.AutomatedShipCargo;
        if (!string.IsNullOrEmpty(automatedShipCargo))
        {
            this.AutomatedShipCargoGroup.Visible = true;
            this.AutomatedShipCargoLabel.Text = automatedShipCargo;
        }
        else
        {
            this.AutomatedShipCargoGroup.Visible = false;
        }
        // A maximum probe stock of zero or less hides the probe line; otherwise it shows
        // current/maximum as whole numbers.
        if (shipInfoProvider.MaximumProbeStock <= 0f)
        {
            this.ShipProbeGroup.Visible = false;
        }
        else
        {
            string probeText = string.Format("{0}{1}{2}", shipInfoProvider.CurrentProbeStock.ToString(0, false, false), "/", shipInfoProvider.MaximumProbeStock.ToString(0, false, false));
            this.ShipProbeGroup.Visible = true;
            this.ShipProbeValue.Text = probeText;
        }
    }

    /// <summary>
    /// Writes six stat labels with false as the second argument, unlike the embedded design panel,
    /// which passes true.
    /// </summary>
    private void RefreshSimpleStats(IShipInfoProvider shipInfoProvider)
    {
        this.HealthLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatHealth, false);
        this.ManpowerLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatManpower, false);
        this.MovementPointsLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatMovement, false);
        this.CommandPointsLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatCommandPoints, false);
        this.OffensivePowerLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatOffensiveMilitaryPower, false);
        this.DefensivePowerLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatDefensiveMilitaryPower, false);
    }
}
