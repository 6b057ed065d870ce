/*
 * Fills tooltip-style GUI panel features from a bound target and, for some of them, a context
 * object. Each Bind calls the base Bind first and then casts the target to the provider interface
 * it needs. A null target or a wrong type ends either in FailAndHide or in simply hiding the
 * panel. Effect panels run a SimulationEffectParser into a list of effect descriptions, hand that
 * list to a GuiEffectMapper, and then size the panel from its children. Garrison panels count
 * ships by size into a dictionary created in Initialize, so Initialize has to run before Bind, and
 * a fixed order of four sizes drives the count table.
 */
#define ENABLE_DIAGNOSTICS
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
using System;
using System.Collections.Generic;
using System.Text;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Shows the effects of the descriptors a target has in its queue, by parsing them into effect
/// lines through the same parser the set panels use.
/// </summary>
public class PanelFeatureEffectsInQueue : GuiPanelFeature {
public AgePrimitiveLabel TitleLabel ;
public GuiEffectMapper EffectMapper ;
public PanelFeatureEffectsInQueue() {
}
public override void Bind (string content, object target, object context) {
#region ORIGINAL

        base.Bind(content, target, context);
        
        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }

        // A target that lacks the queue interface hides the panel without FailAndHide, unlike a
        // null target, so such targets are treated as simply having nothing to show.
        var targetAsEffectProvider = this.target as IDescriptorEffectInQueueProvider;
        if (targetAsEffectProvider == null)
        {
            base.AgeTransform.Visible = false;
            return;
        }

        var effects = new List<SimulationEffect.EffectDescription>();

        // The parser only takes an IDescriptorEffectProvider, so the queue provider is wrapped in
        // ProviderAdapter and its queued descriptors are parsed like any other descriptor set,
        // appending into the effects list passed by ref.
        var parser = new SimulationEffectParser();
        parser.ParseDescriptorEffectProvider(
            new ProviderAdapter(targetAsEffectProvider),
            ref effects,
            null,
            true,
            false);

        // With no parsed effect lines there is nothing to map, so the panel is hidden before the
        // mapper or any layout is touched.
        if (effects.Count == 0)
        {
            base.AgeTransform.Visible = false;
            return;
        }

        this.EffectMapper.LoadEffects(effects, true, false, true);
        // Height comes from the last visible child and is then raised to minimumHeight; for
        // example a fitted height of 40 with a minimum of 64 gives 64, while 90 stays 90.
        base.AgeTransform.FitToLastVisibleChildVertically();
        base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, base.minimumHeight);
        return;
#endregion
}
/// <summary>
/// Adapts IDescriptorEffectInQueueProvider to IDescriptorEffectProvider by forwarding DefaultClass
/// to DefaultClassInQueue and GetDescriptors to GetDescriptorsInQueue; it holds only the wrapped
/// provider reference.
/// </summary>
private struct ProviderAdapter : IDescriptorEffectProvider {
#region ORIGINAL

        private readonly IDescriptorEffectInQueueProvider provider;

        public ProviderAdapter(IDescriptorEffectInQueueProvider provider)
        {
            this.provider = provider;
        }

        public StaticString DefaultClass
        {
            get { return this.provider.DefaultClassInQueue; }
        }

        public IEnumerable<SimulationDescriptor> GetDescriptors()
        {
            return this.provider.GetDescriptorsInQueue();
        }

        
#endregion
}
} // PanelFeatureEffectsInQueue




/// <summary>
/// Extends the base effects panel by placing the effect lines under the title and picking the title
/// text from whether the system management planet window is visible.
/// </summary>
public class PanelFeatureEffectsResource : PanelFeatureEffects
{
public PanelFeatureEffectsResource() {
}
public override void Bind (string content, object target, object context) {
#region ORIGINAL
        base.Bind(content, target, context);

        // Without a title label the effect table keeps its margin and no title text is set; the
        // layout below still runs.
        if (this.TitleLabel != null)
        {
            // The table starts just under the title; with a title at Y 10, height 20 and an
            // upscale factor of 1, the margin is 10 + 20 + 2 = 32 pixels.
            this.EffectMapper.EffectLinesTable.PixelMarginTop = TitleLabel.AgeTransform.Y + TitleLabel.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
            
            if (Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>(true).Visible)
            {
                // planet window opened from the system management module, use the old feature title
                this.TitleLabel.Text = Gui.Localize("%PanelFeatureEffectsResourceTitle");
            }
            else
            {
                // not in the system management module, use a more appropriate title
                this.TitleLabel.Text = Gui.Localize("%PanelFeatureEffectsUpgradeTitle");
            }
        }

        // Children are arranged first so the vertical fit reads their final positions; fitting
        // before arranging would size the panel from stale layout.
        base.AgeTransform.ArrangeChildren(false);
        base.AgeTransform.FitToLastVisibleChildVertically();

        // The tooltip window is flagged dirty only after this panel's height is final, so it
        // reacts to the new size.
        Gui.GuiService.GetWindow<GuiTooltipWindow>(true).Dirty = true;


        
#endregion
}
} // PanelFeatureEffectsResource




/// <summary>
/// Shows one titled block per descriptor effect set that the target returns for the chosen
/// EffectSet, each block bound by a PanelFeatureEffectsSetsItem.
/// </summary>
public class PanelFeatureEffectsSets : GuiPanelFeature {
//Fields and Properties
public Transform SetPrefab ;
public AgePrimitiveLabel TitleLabel ;
public AgeTransform SetsTable ;
/// <summary>
/// Picks which set GetDescriptorSet returns; the values in EffectSet run from 0 to 3.
/// </summary>
public PanelFeatureEffectsSets.EffectSet SelectedEffectSet ;
public PanelFeatureEffectsSets() {
}
public override void Bind (string content, object target, object context) {
#region ORIGINAL

        base.Bind(content, target, context);
        
        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }

        var effectProvider = this.target as IDescriptorEffectSetProvider;
        if (effectProvider == null)
        {
            FailAndHide("Target '{0}' is not a IDescriptorEffectProvider.", this.target);
            return;
        }

        // A null or empty set list hides this feature before the table is reserved.
        var effects = effectProvider.GetDescriptorSet(this.SelectedEffectSet);
        if (effects == null || effects.Count == 0)
        {
            base.GetComponent<AgeTransform>().Visible = false;
            return;
        }

        // Visibility is set back to true because an earlier Bind on the same feature may have
        // hidden it.
        base.GetComponent<AgeTransform>().Visible = true;

        this.SetsTable.StrictVisibility = true;
        // Same margin rule as the resource panel: title bottom plus two upscaled pixels.
        this.SetsTable.PixelMarginTop = this.TitleLabel.AgeTransform.Y + this.TitleLabel.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
        // One table child is reserved per set, created from SetPrefab under the given name.
        this.SetsTable.ReserveChildren(effects.Count, this.SetPrefab, "SkillTreeSkill");
        // Each set is passed with its child to BindSets, which binds the item; an item whose set
        // parses to no effects hides itself.
        this.SetsTable.RefreshChildrenArray<DescriptorEffectSet>(effects.ToArray(), new AgeTransform.RefreshTableItem<DescriptorEffectSet>(BindSets));
        this.SetsTable.ArrangeChildren(false);

        // If every item hid itself, the sets parsed to nothing and the whole feature is hidden.
        if (this.SetsTable.GetVisibleChildrenCount() == 0)
        {
            base.AgeTransform.Visible = false;
            return;
        }

        // Height is margin top, table height and margin bottom added together; for example 32 +
        // 200 + 8 = 240, then raised to minimumHeight if smaller.
        base.AgeTransform.Height = this.SetsTable.PixelMarginTop + this.SetsTable.Height + this.SetsTable.PixelMarginBottom;
        base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, base.minimumHeight);
        
#endregion
}
/// <summary>
/// Binds one table child to its set; a child without a PanelFeatureEffectsSetsItem component is
/// left untouched.
/// </summary>
private void BindSets (AgeTransform tableItem, DescriptorEffectSet effectProvider, Int32 index) {
#region ORIGINAL
        
        PanelFeatureEffectsSetsItem item = tableItem.GetComponent<PanelFeatureEffectsSetsItem>();
        if (item != null)
        {
            item.Bind(effectProvider);
        }

        
#endregion
}
//Nested Types
public enum  EffectSet  {
SkillCurrentLevel = 0, // 0x00000000
SkillNextLevel = 1, // 0x00000001
Hero = 2, // 0x00000002
Planet = 3, // 0x00000003
}
} // PanelFeatureEffectsSets




/// <summary>
/// Renders one descriptor effect set as a title followed by its parsed effect lines.
/// </summary>
public class PanelFeatureEffectsSetsItem : GuiBehaviour {
//Fields and Properties
public AgePrimitiveLabel TitleLabel ;
public GuiEffectMapper EffectMapper ;
public PanelFeatureEffectsSetsItem() {
}
public void Bind (DescriptorEffectSet effectProvider) {
#region ORIGINAL
        // A null set returns at once and leaves the item's visibility as it was.
        if (effectProvider == null)
        {
            return;
        }

        List<SimulationEffect.EffectDescription> effects = new List<SimulationEffect.EffectDescription>();
        SimulationEffectParser parser = new SimulationEffectParser();
        parser.ParseDescriptorEffectProvider(
            effectProvider,
            ref effects,
            null,
            true,
            false);

        
        // A set that parses to no effect lines hides the item, which the parent then sees in its
        // visible-children count.
        if (effects.Count == 0)
        {
            base.AgeTransform.Visible = false;
            return;
        }

        // The set title is cast to string before it is shown.
        this.TitleLabel.Text = (string)effectProvider.Title;
        // Computes the extents of the label to know where it ends.
        this.TitleLabel.AgeTransform.ComputeExtents(0f, 0f);

        // The extents computed just above make the title's Y and height current, so this margin
        // sits under the new text rather than the previous one.
        this.EffectMapper.EffectLinesTable.PixelMarginTop = TitleLabel.AgeTransform.Y + TitleLabel.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
        this.EffectMapper.LoadEffects(effects, true, false, true);
        // Item height is the margin plus the effect table height, with no bottom margin and no
        // minimum height applied.
        base.AgeTransform.Height = this.EffectMapper.EffectLinesTable.PixelMarginTop + this.EffectMapper.EffectLinesTable.Height;
        // Made visible again, as an earlier Bind on the same item may have hidden it.
        base.AgeTransform.Visible = true;
        
#endregion
}
} // PanelFeatureEffectsSetsItem




/// <summary>
/// Shows the empire point gain string that a target reports for a cost resolution context.
/// </summary>
public class PanelFeatureEmpirePointGain : GuiPanelFeature {
public AgePrimitiveLabel GainValue ;
public PanelFeatureEmpirePointGain() {
}
public override void Bind (string content, object target, object context) {
#region ORIGINAL
        base.Bind(content, target, context);
        
        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }

        // The context is required here, as it is the ICostResolutionContext the gain is computed
        // against.
        if (context == null)
        {
            FailAndHide("Context is null.");
            return;
        }

        var costResolution = this.context as ICostResolutionContext;
        if (costResolution == null)
        {
            FailAndHide("Context '{0}' is not a ICostResolutionContext.", this.context);
            return;
        }

        // A target without the gain interface hides the panel silently rather than failing.
        var empirePointGainProvider = this.target as IEmpirePointGainProvider;
        if (empirePointGainProvider == null)
        {
            base.AgeTransform.Visible = false;
            return;
        }

        float n = empirePointGainProvider.GetEmpirePointGain(costResolution);
        // Only an exact zero gain hides the panel, so any negative or positive gain goes on to the
        // string check.
        if (n == 0f)
        {
            base.AgeTransform.Visible = false;
            return;
        }

        var empirePointGainString = empirePointGainProvider.GetEmpirePointGainString(costResolution);
        // Even with a non-zero gain, an empty or null string hides the panel, so the string
        // provider decides the final say.
        if (string.IsNullOrEmpty(empirePointGainString))
        {
            base.AgeTransform.Visible = false;
            return;
        }

        base.AgeTransform.Visible = true;
        GainValue.Text = empirePointGainString;
        
#endregion
}
} // PanelFeatureEmpirePointGain




/// <summary>
/// Shows the failure infos of a target as one formatted label.
/// </summary>
public class PanelFeatureFailureInfos : GuiPanelFeature {
public AgePrimitiveLabel FailureInfosLabel ;
public PanelFeatureFailureInfos() {
}
public override void Bind (string content, object target, object context) {
#region ORIGINAL

        base.Bind(content, target, context);
        
        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }

        IFailureInfosProvider failureInfoProvider = this.target as IFailureInfosProvider;
        if (failureInfoProvider == null)
        {
            FailAndHide("Target '{0}' is not a IFailureInfosProvider.", this.target);
            return;
        }

        // Gui.FormatFailureInfos turns the list into display text; an empty or null result hides
        // the panel.
        string localizedFailureInfos = Gui.FormatFailureInfos(failureInfoProvider.FailureInfos);
        if (string.IsNullOrEmpty(localizedFailureInfos))
        {
            base.AgeTransform.Visible = false;
            return;
        }

        this.FailureInfosLabel.Text = localizedFailureInfos;
        // Fit then clamp to minimumHeight, as in the queue effects panel.
        base.AgeTransform.FitToLastVisibleChildVertically();
        base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, base.minimumHeight);
        
#endregion
}
} // PanelFeatureFailureInfos




/// <summary>
/// Shows Fidsi output either for a star system colonized by the player or for any other simulation
/// object.
/// </summary>
public class PanelFeatureFidsi : GuiPanelFeature {
//Fields and Properties
public AgePrimitiveLabel BasePlanetOutputTitle ;
public FidsiEnumerator FidsiEnumerator ;
public PanelFeatureFidsi() {
}
public override void Bind (string content, object target, object context) {
#region ORIGINAL

        base.Bind(content, target, context);
        
        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }

        ISimulationObjectProvider targetAsSimulationObjectProvider = this.target as ISimulationObjectProvider;
        if (targetAsSimulationObjectProvider == null)
        {
            FailAndHide("Target '{0}' is not a ISimulationObjectProvider.", this.target);
            return;
        }

        // A star system still has to pass the ISimulationObjectProvider check above, and it takes
        // its own branch with the base planet output title hidden.
        if (this.target is GuiStarSystem)
        {
            this.BasePlanetOutputTitle.Visible = false;

            GuiStarSystem galacticStarSystem = this.target as GuiStarSystem;
            // Only a star system colonized by Gui.PlayerEmpire is shown; an uncolonized one or one
            // owned by another empire hides the panel.
            if (galacticStarSystem.ColonizedStarSystem != null && galacticStarSystem.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
            {
                this.FidsiEnumerator.LoadStarSystem();
                this.FidsiEnumerator.Refresh(galacticStarSystem.ColonizedStarSystem);
            }
            else
            {
                base.AgeTransform.Visible = false;
                return;
            }
        }
        else
        {
            this.BasePlanetOutputTitle.Visible = true;
            // Other targets load the planet layout and refresh from the provider's simulation
            // object, with the base planet output title shown.
            this.FidsiEnumerator.LoadPlanet(false, false);
            this.FidsiEnumerator.Refresh(targetAsSimulationObjectProvider.SimulationObject);
        }

        // Arranging runs for both branches that did not return early.
        base.AgeTransform.ArrangeChildren(false);
        
#endregion
}
} // PanelFeatureFidsi




/// <summary>
/// Compact garrison summary: title and colour, command points, ship counts by size, health, offense
/// and defense.
/// </summary>
public class PanelFeatureGarrisonCompactInfoEmbedded : GuiPanelFeature {
//Fields and Properties
public AgePrimitiveImage TitleBackground ;
public AgePrimitiveLabel TitleLabel ;
public AgePrimitiveLabel CommandValue ;
public AgePrimitiveLabel ShipCountsLabel ;
public AgeTransform CountBySizeTable ;
public Transform CountBySizeDupletPrefab ;
public AgePrimitiveLabel HealthLabel ;
public AgePrimitiveLabel OffenseLabel ;
public AgePrimitiveLabel DefenseLabel ;
/// <summary>
/// Fixed display order of ship sizes, filled in Initialize; each entry becomes one row of the count
/// table.
/// </summary>
List<string> sortedShipSizes  ; //Field
/// <summary>
/// Ship count per size string, rebuilt on every Bind.
/// </summary>
Dictionary<string, int> shipCountBySize  ; //Field
public PanelFeatureGarrisonCompactInfoEmbedded() {
}
public override void Bind (string content, object target, object context) {
#region ORIGINAL

        base.Bind(content, target, context);
        
        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }

        // The target must provide title, colour and garrison info in turn; each failed cast calls
        // FailAndHide, which writes its message into TitleLabel.
        ITitleProvider titleProvider = this.target as ITitleProvider;
        if (titleProvider == null)
        {
            FailAndHide("Target '{0}' is not a ITitleProvider.", this.target);
            return;
        }
        this.TitleLabel.Text = titleProvider.Title;

        IColorProvider colorProvider = this.target as IColorProvider;
        if (colorProvider == null)
        {
            FailAndHide("Target '{0}' is not a IColorProvider.", this.target);
            return;
        }
        this.TitleLabel.TintColor = colorProvider.Color;
        this.TitleBackground.TintColor = colorProvider.Color;

        IGarrisonInfoProvider garrisonProvider = this.target as IGarrisonInfoProvider;
        if (garrisonProvider == null)
        {
            FailAndHide("Target '{0}' is not a IGarrisonInfoProvider.", this.target);
            return;
        }
        this.CommandValue.Text = garrisonProvider.CommandPoints.ToString(0, false, false);

        // The dictionary lives across binds, so it is cleared first; without this, counts from the
        // previous target would be added to the new ones.
        this.shipCountBySize.Clear();
        IEnumerable<GuiShip> guiShips = garrisonProvider.GetGuiShips(true);
        Int32 shipCount = 0;
        // Each ship adds one to its size entry; ships of sizes Small, Small and Large give Small 2
        // and Large 1, and a total of 3.
        foreach(GuiShip shipGui in guiShips)
        {
            if (this.shipCountBySize.ContainsKey((string)shipGui.Size))
            {
                this.shipCountBySize[(string)shipGui.Size] += 1;
            }
            else
            {
                this.shipCountBySize.Add((string)shipGui.Size, 1);
            }
            ++shipCount;
        }
        // Counts of 0 and 1 use the singular format and 2 or more the plural one.
        if (shipCount > 1)
        {
            this.ShipCountsLabel.Text = Gui.Localize("%PanelFeatureShipCountFormatPlural", shipCount.ToString());
        }
        else
        {
            this.ShipCountsLabel.Text = Gui.Localize("%PanelFeatureShipCountFormatSingle", shipCount.ToString());
        }

        // Four rows are reserved, one per entry in sortedShipSizes, whatever sizes the garrison
        // actually has.
        this.CountBySizeTable.ReserveChildren(this.sortedShipSizes.Count, this.CountBySizeDupletPrefab, "Item");
        this.CountBySizeTable.RefreshChildrenIList<string>(this.sortedShipSizes, new AgeTransform.RefreshTableItem<string>(RefreshCountBySize));

        float health = garrisonProvider.Health;
        float maximumHealth = garrisonProvider.MaximumHealth;
        // Health is shown as current over maximum, for example 80/100.
        this.HealthLabel.Text = string.Format("{0}/{1}", health.ToString(0, false, false), maximumHealth.ToString(0, false, false));

        float offensivePower = garrisonProvider.OffensiveMilitaryPower;
        this.OffenseLabel.Text = offensivePower.ToString(0, false, false);

        float defensivePower = garrisonProvider.DefensiveMilitaryPower;
        this.DefenseLabel.Text = defensivePower.ToString(0, false, false);

        base.AgeTransform.ArrangeChildren(false);
        
#endregion
}
public override void Unbind () {
#region ORIGINAL
        base.Unbind();

        
#endregion
}
/// <summary>
/// Puts the failure message into the title before the base handling; only args[0] is formatted into
/// the title, while the base call receives the full arguments.
/// </summary>
protected override void FailAndHide (string format, params object[] args) {
#region ORIGINAL
        if (args != null && args.Length > 0)
        {
            TitleLabel.Text = string.Format(format, args[0]);
        }
        else
        {
            TitleLabel.Text = format;
        }

        base.FailAndHide(format, args);
        
#endregion
}
/// <summary>
/// Creates the count dictionary and the size order Small, Medium, Large, Mothership that Bind
/// depends on.
/// </summary>
protected override void Initialize () {
#region ORIGINAL
        base.Initialize();

        this.shipCountBySize = new Dictionary<string, int>();
        this.sortedShipSizes = new List<string>();
        this.sortedShipSizes.Add((string)GuiShipDesign.ShipSizeSmall);
        this.sortedShipSizes.Add((string)GuiShipDesign.ShipSizeMedium);
        this.sortedShipSizes.Add((string)GuiShipDesign.ShipSizeLarge);
        this.sortedShipSizes.Add((string)GuiShipDesign.ShipSizeMothership);

        this.CountBySizeTable.StrictVisibility = true;
        
#endregion
}
/// <summary>
/// Fills one size row; a size with no ships shows 0 at alpha 0.1, so with Small 2 and Large 1, the
/// Medium and Mothership rows are dimmed.
/// </summary>
private void RefreshCountBySize (AgeTransform item, string shipSize, Int32 index) {
#region ORIGINAL
        ValueDuplet valueDuplet = item.GetComponent<ValueDuplet>();
        valueDuplet.Symbol.Image = Gui.GetTexture((StaticString)shipSize, Gui.ImageSize.Small);
        if (this.shipCountBySize.ContainsKey(shipSize))
        {
            valueDuplet.Value.Text = this.shipCountBySize[shipSize].ToString();
            item.Alpha = 1f;
        }
        else
        {
            valueDuplet.Value.Text = "0";
            item.Alpha = 0.1f;
        }
        
#endregion
}
} // PanelFeatureGarrisonCompactInfoEmbedded




/// <summary>
/// Full garrison summary: title and colour, command, assigned hero, expedition power, ship counts
/// by size, health, manpower with troops, movement, action points and fighters and bombers.
/// </summary>
public class PanelFeatureGarrisonInfo : GuiPanelFeature {
//Fields and Properties
public AgePrimitiveImage TitleBackground ;
public AgePrimitiveLabel TitleLabel ;
public AgePrimitiveLabel CommandValue ;
public AgeTransform HeroGroup ;
public AgePrimitiveImage HeroPortrait ;
public AgePrimitiveLabel HeroTitle ;
public AgePrimitiveLabel ShipCountsLabel ;
public AgeTransform CountBySizeTable ;
public Transform CountBySizeDupletPrefab ;
public AgeTransform FleetExpeditionPowerGroup ;
public AgePrimitiveLabel FleetExpeditionPowerValue ;
public AgePrimitiveLabel HealthLabel ;
public AgePrimitiveLabel ManpowerLabel ;
public AgePrimitiveLabel MovementLabel ;
public AgePrimitiveLabel ActionPointLabel ;
public AgeTransform FighterBomberGroup ;
public AgePrimitiveLabel FighterLabel ;
public AgePrimitiveLabel BomberLabel ;
List<string> sortedShipSizes ;
Dictionary<string, Int32> shipCountBySize ;
/// <summary>
/// Reused by FormatTroops and emptied at the start of each call.
/// </summary>
StringBuilder stringBuilder = new StringBuilder();
public PanelFeatureGarrisonInfo() {
}
public override void Bind (string content, object target, object context) {
#region ORIGINAL
        base.Bind(content, target, context);

        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }

        // The context is needed later, where FormatTroops reads it as the Empire that owns the
        // troop data.
        if (context == null)
        {
            FailAndHide("Context is null.");
            return;
        }

        IGarrisonInfoProvider garrisonInfoProvider = this.target as IGarrisonInfoProvider;
        if (garrisonInfoProvider == null)
        {
            FailAndHide("Target '{0}' is not a IGarrisonInfoProvider.", this.target);
            return;
        }

        this.RefreshTitleAndColor();
        this.RefreshFleetInformation(garrisonInfoProvider);

        base.AgeTransform.ArrangeChildren(false);
        
#endregion
}
protected override void FailAndHide (string format, params object[] args) {
#region ORIGINAL
        if (null != args && 0 < args.Length)
        {
            this.TitleLabel.Text = string.Format(format, args[0]);
        }
        else
        {
            this.TitleLabel.Text = format;
        }

        base.FailAndHide(format, args);
        
#endregion
}
protected override void Initialize () {
#region ORIGINAL
        base.Initialize();

        this.shipCountBySize = new Dictionary<string, int>();
        this.sortedShipSizes = new List<string>();
        this.sortedShipSizes.Add((string)GuiShipDesign.ShipSizeSmall);
        this.sortedShipSizes.Add((string)GuiShipDesign.ShipSizeMedium);
        this.sortedShipSizes.Add((string)GuiShipDesign.ShipSizeLarge);
        this.sortedShipSizes.Add((string)GuiShipDesign.ShipSizeMothership);

        this.CountBySizeTable.StrictVisibility = true;
        
#endregion
}
/// <summary>
/// Sets title text and tints both title label and background with the target's colour, failing if
/// either interface is missing.
/// </summary>
private void RefreshTitleAndColor () {
#region ORIGINAL
        ITitleProvider titleProvider = this.target as ITitleProvider;
        if (null == titleProvider)
        {
            FailAndHide("Target '{0}' is not a ITitleProvider.", this.target);
            return;
        }
        this.TitleLabel.Text = titleProvider.Title;

        IColorProvider colorProvider = this.target as IColorProvider;
        if (colorProvider == null)
        {
            FailAndHide("Target '{0}' is not a IColorProvider.", this.target);
            return;
        }
        this.TitleLabel.TintColor = colorProvider.Color;
        this.TitleBackground.TintColor = colorProvider.Color;
        
#endregion
}
/// <summary>
/// Fills the top section and then calls the ship, stats and fighter/bomber refreshes.
/// </summary>
private void RefreshFleetInformation (IGarrisonInfoProvider garrisonInfoProvider) {
#region ORIGINAL
        this.CommandValue.Text = garrisonInfoProvider.CommandPoints.ToString(0, false, false);

        var hero = garrisonInfoProvider.AssignedHero;
        // The hero group shows only when a hero is assigned; portrait and title are set only then.
        this.HeroGroup.Visible = hero != null;
        if (this.HeroGroup.Visible)
        {
            var guiHero = new GuiHero(hero);
            this.HeroPortrait.Image = guiHero.GetImage(Gui.ImageSize.Large);
            this.HeroTitle.Text = Gui.Localize("%PanelFeatureFleetCommanderFormat", guiHero.Title, guiHero.Level.ToString());
        }

        float expeditionPower = garrisonInfoProvider.ExpeditionPower;
        // Expedition power is shown only when strictly above zero.
        if (expeditionPower > 0f)
        {
            this.FleetExpeditionPowerGroup.Visible = true;
            this.FleetExpeditionPowerValue.Text = expeditionPower.ToString(0, false, false);
        }
        else
        {
            this.FleetExpeditionPowerGroup.Visible = false;
        }
        this.RefreshShipsCountBySize(garrisonInfoProvider);
        this.RefreshSimpleStats(garrisonInfoProvider);
        this.RefreshFighterBomber(garrisonInfoProvider);
        
#endregion
}
/// <summary>
/// Same size counting and four-row table as the compact panel, with the dictionary cleared first.
/// </summary>
private void RefreshShipsCountBySize (IGarrisonInfoProvider garrisonInfoProvider) {
#region ORIGINAL
        this.shipCountBySize.Clear();
        IEnumerable<GuiShip> guiShips = garrisonInfoProvider.GetGuiShips(true);
        Int32 shipCount = 0;
        foreach(GuiShip shipGui in guiShips)
        {
            if (this.shipCountBySize.ContainsKey((string)shipGui.Size))
            {
                this.shipCountBySize[(string)shipGui.Size] += 1;
            }
            else
            {
                this.shipCountBySize.Add((string)shipGui.Size, 1);
            }
            ++shipCount;
        }
        if (shipCount > 1)
        {
            this.ShipCountsLabel.Text = Gui.Localize("%PanelFeatureShipCountFormatPlural", shipCount.ToString());
        }
        else
        {
            this.ShipCountsLabel.Text = Gui.Localize("%PanelFeatureShipCountFormatSingle", shipCount.ToString());
        }

        this.CountBySizeTable.ReserveChildren(this.sortedShipSizes.Count, this.CountBySizeDupletPrefab, "Item");
        this.CountBySizeTable.RefreshChildrenIList<string>(this.sortedShipSizes, new AgeTransform.RefreshTableItem<string>(RefreshCountBySize));
        
#endregion
}
private void RefreshSimpleStats (IGarrisonInfoProvider garrisonInfoProvider) {
#region ORIGINAL
        this.RefreshHealth(garrisonInfoProvider);
        this.RefreshManpower(garrisonInfoProvider);
        this.MovementLabel.Text = string.Format("{0}/{1}", garrisonInfoProvider.MovementPoints.ToString(0, false, false), garrisonInfoProvider.MaximumMovementPoints.ToString(0, false, false));
        // The action point label always shows a denominator of 1.
        this.ActionPointLabel.Text = string.Format("{0}/1", garrisonInfoProvider.ActionPoints.ToString(0, false, false));
        
#endregion
}
private void RefreshFighterBomber (IGarrisonInfoProvider garrisonInfoProvider) {
#region ORIGINAL
        // Panels without a fighter/bomber group skip this section entirely.
        if (this.FighterBomberGroup != null)
        {
            float fighterUnitsCount = garrisonInfoProvider.FighterUnitsCount;
            float bomberUnitsCount = garrisonInfoProvider.BomberUnitsCount;
            this.FighterLabel.Text = fighterUnitsCount.ToString(0, false, false);
            this.BomberLabel.Text = bomberUnitsCount.ToString(0, false, false);
            // Comparing with float.Epsilon shows the group as soon as either count is above zero.
            this.FighterBomberGroup.Visible = fighterUnitsCount > float.Epsilon || bomberUnitsCount > float.Epsilon;
        }
        
#endregion
}
private void RefreshHealth (IGarrisonInfoProvider garrisonInfoProvider) {
#region ORIGINAL
        float health = garrisonInfoProvider.Health;
        float maximumHealth = garrisonInfoProvider.MaximumHealth;
        float healthRegen = garrisonInfoProvider.HealthRegenPercentage;

        // Below maximum, the regen percentage is appended in blue-gray markup; at 80 of 100 health
        // the label reads the health pair followed by the regen per turn, while 100 of 100 shows
        // only the pair.
        if (health < maximumHealth)
        {
            this.HealthLabel.Text = string.Format("{0}/{1}  [blue-gray]{2}/[turn]#REVERT#", health.ToString(0, false, false), maximumHealth.ToString(0, false, false), healthRegen.ToString(0, true, true));
        }
        else
        {
            this.HealthLabel.Text = string.Format("{0}/{1}", health.ToString(0, false, false), maximumHealth.ToString(0, false, false));
        }
        
#endregion
}
private void RefreshManpower (IGarrisonInfoProvider garrisonInfoProvider) {
#region ORIGINAL
        float manpower = garrisonInfoProvider.Manpower;
        float maximumManpower = garrisonInfoProvider.MaximumManpower;
        // Division is guarded, so a maximum of 0 gives 0 instead of a NaN or infinity; 300 of 400
        // gives 0.75.
        float manpowerPercentage = maximumManpower > 0f ? manpower / maximumManpower : 0f;
        float manpowerRegen = garrisonInfoProvider.ManpowerRegenPercentage;

        // As with health, regen is shown only while manpower is below its maximum.
        if (manpower < maximumManpower)
        {
            this.ManpowerLabel.Text = string.Format("{0}  [blue-gray]{1}/[turn]#REVERT#  {2}", manpowerPercentage.ToString(0, true, false), manpowerRegen.ToString(0, true, true), this.FormatTroops(manpower));
        }
        else
        {
            this.ManpowerLabel.Text = string.Format("{0} {1}",  manpowerPercentage.ToString(0, true, false), this.FormatTroops(manpower));
        }
        
#endregion
}
private void RefreshCountBySize (AgeTransform item, string shipSize, Int32 index) {
#region ORIGINAL
        ValueDuplet valueDuplet = item.GetComponent<ValueDuplet>();
        valueDuplet.Symbol.Image = Gui.GetTexture((StaticString)shipSize, Gui.ImageSize.Small);
        if (this.shipCountBySize.ContainsKey(shipSize))
        {
            valueDuplet.Value.Text = this.shipCountBySize[shipSize].ToString();
            item.Alpha = 1f;
        }
        else
        {
            valueDuplet.Value.Text = "0";
            item.Alpha = 0.1f;
        }

        
#endregion
}
/// <summary>
/// Builds the troop breakdown for a manpower amount from the context empire's DepartmentOfDefense;
/// a missing empire or department logs a warning and returns an empty string.
/// </summary>
private string FormatTroops (Single manpower) {
#region ORIGINAL
        this.stringBuilder.Length = 0;

        Empire empire = this.context as Empire;
        if (empire == null)
        {
            Gui.LogWarning("The context is not an Empire");
            return string.Empty;
        }

        DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
        if (departmentOfDefense == null)
        {
            Gui.LogWarning("Could not retrieve the DepartmentOfDefense of empire {0}", empire.Name);
            return string.Empty;
        }

        // Each troop type index is cast to GroundBattleTroopType, and only unlocked types are
        // written as a symbol followed by a count.
        for (int i = 0; i < GroundBattle.TroopTypeCount; i++)
        {
            GroundBattleTroopType troopType = (GroundBattleTroopType)i;
            if (departmentOfDefense.HasUnlockedTroopType(troopType))
            {
                // The space separator depends on the enum index, so it is added before every
                // unlocked type except the first enum value.
                if (i > 0)
                {
                    this.stringBuilder.Append(" ");
                }
                this.stringBuilder.Append("[blue-gray]");
                this.stringBuilder.Append(Gui.GetSymbolString((StaticString)("Troop" + troopType.ToString() + "Common")));
                this.stringBuilder.Append(" ");
                this.stringBuilder.Append("#REVERT#");
                this.stringBuilder.Append(this.GetTroopCount(troopType, manpower, departmentOfDefense));
            }
        }

        return this.stringBuilder.ToString();
        
#endregion
}
/// <summary>
/// Splits manpower by each type's share of the total weight and divides by its cost; weight 2 of 5
/// gives 0.4, and 0.4 × 300 / 20 rounds to 6.
/// </summary>
private Int32 GetTroopCount (GroundBattleTroopType troopType, Single manpower, DepartmentOfDefense departmentOfDefense) {
#region ORIGINAL
        float totalTroopWeight = departmentOfDefense.GetTroopTotalWeight();
        // A total weight of 0 gives a share of 0 rather than a division by zero.
        float troopWeight = totalTroopWeight == 0f ? 0f : departmentOfDefense.GetTroopWeight(troopType) / totalTroopWeight;
        float troopCost = departmentOfDefense.GetTroopCost(troopType);
        return Mathf.RoundToInt(troopWeight * manpower / troopCost);
        
#endregion
}
} // PanelFeatureGarrisonInfo




/// <summary>
/// Garrison summary for an automated fleet: title, command, movement, cargo, destination and a
/// delivery status built from failure infos.
/// </summary>
public class PanelFeatureGarrisonInfoAutomatedFleet : GuiPanelFeature {
//Fields and Properties
public AgePrimitiveImage TitleBackground ;
public AgePrimitiveLabel TitleLabel ;
public AgePrimitiveLabel CommandValue ;
public AgePrimitiveLabel MovementLabel ;
public AgePrimitiveImage ShipRoleIcon ;
public AgePrimitiveLabel ShipRoleLabel ;
public AgePrimitiveImage ShipSizeIcon ;
public AgePrimitiveLabel ShipSizeLabel ;
public AgePrimitiveLabel AutomatedShipCargoLabel ;
public AgeTransform DestinationGroup ;
public AgePrimitiveLabel DestinationLabel ;
public AgeTransform FleetStatusGroup ;
public AgePrimitiveLabel FleetStatusLabel ;
/// <summary>
/// Reused for each delivery check and cleared after it.
/// </summary>
List<FailureInfo> failureInfos  = new List<FailureInfo>(); //Field
public PanelFeatureGarrisonInfoAutomatedFleet() {
}
public override void Bind (string content, object target, object context) {
#region ORIGINAL
        base.Bind(content, target, context);

        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }

        ITitleProvider titleProvider = this.target as ITitleProvider;
        if (titleProvider == null)
        {
            FailAndHide("Target '{0}' is not a ITitleProvider.", this.target);
            return;
        }
        this.TitleLabel.Text = titleProvider.Title;

        IColorProvider colorProvider = this.target as IColorProvider;
        if (colorProvider == null)
        {
            FailAndHide("Target '{0}' is not a IColorProvider.", this.target);
            return;
        }
        this.TitleLabel.TintColor = colorProvider.Color;
        this.TitleBackground.TintColor = colorProvider.Color;
        
        IGarrisonInfoProvider garrisonInfoProvider = this.target as IGarrisonInfoProvider;
        if (garrisonInfoProvider == null)
        {
            FailAndHide("Target '{0}' is not a IGarrisonInfoProvider.", this.target);
            return;
        }

        this.CommandValue.Text = garrisonInfoProvider.CommandPoints.ToString(0, false, false);

        Empire empire = null;
        IEnumerable<GuiShip> guiShips = garrisonInfoProvider.GetGuiShips(true);
        // Only the first ship is read; it sets the size and role icons and supplies the empire,
        // and the loop stops there.
        foreach(GuiShip shipGui in guiShips)
        {
            this.ShipSizeIcon.Image = Gui.GetTexture(shipGui.Size, Gui.ImageSize.Small);
            this.ShipSizeLabel.Text = Gui.GetTitle(shipGui.Size);
            this.ShipRoleIcon.Image = Gui.GetTexture(shipGui.Role, Gui.ImageSize.Small);
            this.ShipRoleLabel.Text = Gui.GetTitle(shipGui.Role);
            // With no ships the empire stays null, which skips the delivery status below.
            empire = shipGui.Empire;
            break;
        }

        this.MovementLabel.Text = string.Format("{0}/{1}", garrisonInfoProvider.MovementPoints.ToString(0, false, false), garrisonInfoProvider.MaximumMovementPoints.ToString(0, false, false));

        this.AutomatedShipCargoLabel.Text = garrisonInfoProvider.AutomatedFleetCargo;

        // The destination is shown only when the first ship's empire equals the player empire.
        if (Gui.PlayerEmpire == empire)
        {
            this.DestinationGroup.Visible = true;
            this.DestinationLabel.Text = garrisonInfoProvider.Destination;
        }
        else
        {
            this.DestinationGroup.Visible = false;
        }

        // Status is hidden by default and shown only when a scheduled delivery cannot deliver.
        this.FleetStatusGroup.Visible = false;

        // Empire can be null if the fleet is dead and being processed as we speak.
        if (empire != null)
        {
            var departmentOfLabour = empire.GetAgency<DepartmentOfLabour>();
            Game.AssertNotNull(departmentOfLabour);

            var scheduledMoveAction = departmentOfLabour.GetEntityActionByEntityAndType<AutomatedDeliveryFleetAction>(garrisonInfoProvider.GUID);
            if (scheduledMoveAction != null)
            {
                // CanDeliver fills failureInfos, which are then formatted into the status label.
                if (scheduledMoveAction.CanDeliver(true, failureInfos) == false)
                {
                    this.FleetStatusGroup.Visible = true;
                    this.FleetStatusLabel.Text = Gui.FormatFailureInfos(failureInfos);
                    this.FleetStatusGroup.ArrangeChildren(false);
                }
                // The list is cleared after every check, whether delivery passed or not, so the
                // next Bind starts empty.
                failureInfos.Clear();
            }
        }
        base.AgeTransform.ArrangeChildren(false);
        
#endregion
}
} // PanelFeatureGarrisonInfoAutomatedFleet




/// <summary>
/// Adds offensive and defensive power labels to the full garrison info panel.
/// </summary>
public class PanelFeatureGarrisonInfoEmbedded : PanelFeatureGarrisonInfo {
//Fields and Properties
public AgePrimitiveLabel OffensivePowerLabel ;
public AgePrimitiveLabel DefensivePowerLabel ;
//Constructors
public PanelFeatureGarrisonInfoEmbedded() {
}
public override void Bind (string content, object target, object context) {
#region ORIGINAL
        // The base Bind does the whole garrison refresh before the two extra labels are set.
        base.Bind(content, target, context);

        // The target is cast again here because the base Bind keeps its cast local.
        IGarrisonInfoProvider garrisonInfoProvider = this.target as IGarrisonInfoProvider;
        if (garrisonInfoProvider == null)
        {
            FailAndHide("Target '{0}' is not a IGarrisonInfoProvider.", this.target);
            return;
        }
        this.OffensivePowerLabel.Text = garrisonInfoProvider.OffensiveMilitaryPower.ToString(0, false, false);
        this.DefensivePowerLabel.Text = garrisonInfoProvider.DefensiveMilitaryPower.ToString(0, false, false);
        
#endregion
}
} // PanelFeatureGarrisonInfoEmbedded




/// <summary>
/// Title row for a garrison list, showing the raw content string.
/// </summary>
public class PanelFeatureGarrisonListTitle : GuiPanelFeatureContainer {
//Fields and Properties
public AgePrimitiveLabel TitleLabel ;
public PanelFeatureGarrisonListTitle() {
}
public override void Bind (string content, object target, object context) {
#region ORIGINAL
        base.Bind(content, target, context);

        // The content string goes to the label as is, with no localization or null check.
        this.TitleLabel.Text = content;
        
#endregion
}
} // PanelFeatureGarrisonListTitle
