/*
 * Builds and maintains the leader card for one inspected empire as seen by a watching empire:
 * name, colour, alliance, diplomatic status, attitude, pressure or war-exhaust trend, diplomatic
 * abilities, and an animated portrait. Bind stores the two empires, sector, screen and client,
 * hooks attitude and alliance-rename events through the property setters, fills every section,
 * then sets Dirty. Refresh places the card over its sector anchor and shrinks the portrait by
 * sector angle. A context menu, a connecting link line and dimming are animated through modifier
 * sets. Tribute display temporarily swaps the pressure section for a tribute section. Mouse
 * callbacks forward hover, leave and click to the client window with the sector.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class LeaderCard : GuiPanel
{
    [Header("Global")]
    public AgeModifierSet CardModifierSet;
    public AgeModifierSet DimmingGlobalModifierSet;

    [Header("Hologram")]
    public AnimatedPortraitDisplay PortraitDisplay;
    public AgeModifierSet DimmingHologramModifierSet;

    [Header("Context Menu")]
    public AgeTransform ContextMenu;
    public AgeTransform ContentTable;
    public AgeModifierSet ContextMenuModifierSet;
    public AgeTransform Link;
    public AgeModifierPosition LinkModifierPosition;
    public AgeModifierAnchor LinkModifierAnchor;

    [Header("Empire Name")]
    public AgePrimitiveImage EmpireColorBarImage;
    public AgePrimitiveLabel EmpireNameLabel;
    public AgePrimitiveImage EmpireIcon;

    [Header("Alliance")]
    public AgeTransform AllianceGroup;
    public AgePrimitiveLabel AllianceNameLabel;

    [Header("Status")]
    public AgeTransform DiplomaticStatusGroup;
    public AgePrimitiveImage DiplomaticStatusIcon;
    public AgePrimitiveLabel DiplomaticStatusLabel;
    public AgePrimitiveLabel DiplomaticStatusPressureLabel;

    [Header("Attitude")]
    public AgeTransform AttitudeGroup;
    public AgePrimitiveLabel AttitudeLabel;
    public AgePrimitiveLabel AttitudeTowardsLabel;

    [Header("Pressure")]
    public AgeTransform PressureGroup;
    public AgePrimitiveImage PressureImage;
    public AgePrimitiveLabel PressureTitle;
    public AgePrimitiveLabel PressureLabel;
    public AgePrimitiveLabel PressureDescription;
    public GuiEffectMapper EffectMapperPressure;

    [Header("Tribute")]
    public AgeTransform TributeGroup;
    public AgePrimitiveImage TributeImage;
    public AgePrimitiveLabel TributeLabel;
    public AgePrimitiveLabel TributeDescription;

    [Header("Diplomatic Abilities")]
    public Transform DiplomaticAbilityItemPrefab;
    public AgeTransform DiplomaticAbilitiesGroup;
    public AgeTransform DiplomaticAbilitiesTableSmall;
    public AgeTransform DiplomaticAbilitiesTableLarge;

    [Header("Footer")]
    public AgePrimitiveLabel ClickLabel;

    /// <summary>
    /// Target values for the dimmed state: card alpha 0.6 and portrait scale 0.98. DisableDimming
    /// restores both to 1.
    /// </summary>
    public static readonly float DimAlphaFactor = 0.6f;
    public static readonly float DimScaleFactor = 0.98f;

    private DepartmentOfForeignAffairs watchingDepartmentOfForeignAffairs;
    private DepartmentOfForeignAffairs inspectedDepartmentOfForeignAffairs;

    private DiplomaticRelation privateDiplomaticRelation;
    private Alliance privateAlliance;

    private readonly StaticString pressureTrendStaticString = new StaticString("PressureTrend");
    /// <summary>
    /// Reused across refreshes: RefreshWarExhaustReasons clears it before each call to
    /// GetWarPointsTrendReasons fills it.
    /// </summary>
    private Dictionary<StaticString, float> warExhaustSourcesCache = new Dictionary<StaticString, float>();

    public GuiEmpire WatchingGuiEmpire { get; private set; }
    public GuiEmpire InspectedGuiEmpire { get; private set; }
    public AgeScreen AgeScreen { get; set; }
    public EmpireSector EmpireSector { get; private set; }

    bool IsInSwapMode { get; set; }
    GuiWindow Client { get; set; }
    IAnimationDataProvider AnimationDataProvider { get; set; }
    /// <summary>
    /// The setter moves the AttitudeChange handler from the old relation to the new one, so
    /// rebinding or assigning null in Unbind leaves no handler on a previous relation. Assigning
    /// null only unsubscribes.
    /// </summary>
    DiplomaticRelation DiplomaticRelation
    {
        get
        {
            return this.privateDiplomaticRelation;
        }
        set
        {
            if (this.privateDiplomaticRelation != null)
            {
                this.privateDiplomaticRelation.AttitudeChange -= this.DiplomaticRelation_AttitudeChange;
            }

            this.privateDiplomaticRelation = value;

            if (this.privateDiplomaticRelation != null)
            {
                this.privateDiplomaticRelation.AttitudeChange += this.DiplomaticRelation_AttitudeChange;
            }
        }
    }
    /// <summary>
    /// Same handler swap as DiplomaticRelation, for the alliance's OnRename event; null clears the
    /// subscription.
    /// </summary>
    Alliance Alliance
    {
        get
        {
            return this.privateAlliance;
        }
        set
        {
            if (this.privateAlliance != null)
            {
                this.privateAlliance.OnRename -= this.Alliance_OnRename;
            }

            this.privateAlliance = value;

            if (this.privateAlliance != null)
            {
                this.privateAlliance.OnRename += this.Alliance_OnRename;
            }
        }
    }

    /// <summary>
    /// Assignment order matters: Alliance, both foreign-affairs departments and DiplomaticRelation
    /// must be set before the Refresh calls, which read them. DiplomaticRelation is taken from the
    /// inspected empire's department toward the watching empire, while the war checks below use the
    /// watching empire's department toward the inspected one.
    /// </summary>
    public void Bind(GuiEmpire watchingGuiEmpire, GuiEmpire inspectedGuiEmpire, EmpireSector empireSector, AgeScreen ageScreen, bool swapMode, GuiWindow client, IAnimationDataProvider animationDataProvider)
    {
        this.WatchingGuiEmpire = watchingGuiEmpire;
        this.InspectedGuiEmpire = inspectedGuiEmpire;
        this.EmpireSector = empireSector;
        this.AgeScreen = ageScreen;
        this.IsInSwapMode = swapMode;
        this.Client = client;
        this.AnimationDataProvider = animationDataProvider;
        this.Alliance = this.InspectedGuiEmpire.Alliance;
        this.watchingDepartmentOfForeignAffairs = this.WatchingGuiEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
        this.inspectedDepartmentOfForeignAffairs = this.InspectedGuiEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
        this.DiplomaticRelation = this.inspectedDepartmentOfForeignAffairs.GetDiplomaticRelation(this.WatchingGuiEmpire.Empire);

        // The pressure-reason refresh writes the pressure section only when not at war; the
        // war-exhaust refresh writes it only when a war instance opposes the two empires. If both
        // write, the war-exhaust text wins because it runs second.
        RefreshEmpireInfo();
        RefreshDiplomaticStatus();
        RefreshPressureReasons();
        RefreshWarExhaustReasons();
        RefreshAttitude();
        RefreshDiplomaticAbilities();
        RefreshClickGroup();

        // Content size is computed after all sections are filled, so the context menu height
        // matches the final content. The card then starts with the menu hidden, the pressure view
        // active and the link pointing at the portrait.
        RefreshContentSize();
        Show(true);
        HideContextMenu(true);
        HideTribute();
        BindPortrait();

        // Set last, after the portrait is bound, because Refresh's size step only resizes a bound
        // portrait.
        Dirty = true;
    }

    /// <summary>
    /// Setting DiplomaticRelation and Alliance to null goes through their setters, which detach the
    /// event handlers.
    /// </summary>
    public void Unbind()
    {
        Client = null;
        EmpireSector = null;
        this.InspectedGuiEmpire = null;
        this.WatchingGuiEmpire = null;
        DiplomaticRelation = null;
        AnimationDataProvider = null;
        Alliance = null;
        UnbindPortrait();
        Dirty = false;
        Hide(true);
    }

    /// <summary>
    /// The alpha check skips work when the menu is already fully shown; a menu partly faded has
    /// alpha other than 1 and is animated again. Content size is refreshed first so the menu opens
    /// at the right height.
    /// </summary>
    public void ShowContextMenu(bool instant = false)
    {
        if (ContextMenu != null && ContextMenu.Alpha != 1f)
        {
            RefreshContentSize();
            if (instant)
            {
                ContextMenu.Alpha = 1f;
            }
            else
            {
                ContextMenuModifierSet.AnimateTo("AgeTransform", "Alpha", 1f);
            }
        }
    }

    /// <summary>
    /// Mirror of ShowContextMenu without the size refresh; a menu already at alpha 0 is left
    /// untouched.
    /// </summary>
    public void HideContextMenu(bool instant = false)
    {
        if (ContextMenu != null && ContextMenu.Alpha != 0f)
        {
            if (instant)
            {
                ContextMenu.Alpha = 0f;
            }
            else
            {
                ContextMenuModifierSet.AnimateTo("AgeTransform", "Alpha", 0f);
            }
        }
    }

    /// <summary>
    /// Only the card alpha is tested, yet both card alpha and portrait scale are changed together,
    /// so the two stay in step.
    /// </summary>
    public void EnableDimming(bool instant = false)
    {
        if (AgeTransform.Alpha != DimAlphaFactor)
        {
            if (instant)
            {
                AgeTransform.Alpha = DimAlphaFactor;
                PortraitDisplay.AgeTransform.UniformScale = DimScaleFactor;
            }
            else
            {
                DimmingGlobalModifierSet.AnimateTo("AgeTransform", "Alpha", DimAlphaFactor);
                DimmingHologramModifierSet.AnimateTo("AgeTransform", "UniformScale", DimScaleFactor);
            }
        }
    }

    public void DisableDimming(bool instant = false)
    {
        if (AgeTransform.Alpha != 1f)
        {
            if (instant)
            {
                AgeTransform.Alpha = 1f;
                PortraitDisplay.AgeTransform.UniformScale = 1f;
            }
            else
            {
                DimmingGlobalModifierSet.AnimateTo("AgeTransform", "Alpha", 1f);
                DimmingHologramModifierSet.AnimateTo("AgeTransform", "UniformScale", 1f);
            }
        }
    }

    /// <summary>
    /// Switches the card to tribute view: pressure group hidden, tribute group filled from the
    /// item's GUI element and content string. The two groups' modifiers are started with opposite
    /// flags, mirrored in HideTribute.
    /// </summary>
    public void ShowTribute(TributeItem tributeItem)
    {
        this.PressureGroup.Visible = false;

        this.TributeGroup.Visible = true;
        this.TributeImage.Texture = Gui.GetTexture(tributeItem.GuiElement.Name, Gui.ImageSize.Small);
        this.TributeLabel.Text = Gui.Localize(tributeItem.GuiElement.Title);
        this.TributeDescription.Text = tributeItem.TributeContentString;

        this.TributeGroup.StartAllModifiers(true);
        this.PressureGroup.StartAllModifiers();

        // Points the link line at the tribute item, whose position is converted from global
        // coordinates to camera space, animating from the current link shape.
        this.SetLinkPositionFrom3D(tributeItem.AgeTransform, true);

        RefreshContentSize();
    }

    /// <summary>
    /// Restores the pressure view and clears the tribute texts so stale text does not remain for
    /// the next ShowTribute.
    /// </summary>
    public void HideTribute()
    {
        this.PressureGroup.Visible = true;
        this.TributeGroup.Visible = false;
        this.TributeLabel.Text = string.Empty;
        this.TributeDescription.Text = string.Empty;
        this.TributeGroup.StartAllModifiers();
        this.PressureGroup.StartAllModifiers(true);

        // Points the link back at the portrait using local coordinates.
        this.SetLinkPositionFrom2D(this.PortraitDisplay.AgeTransform, true);

        RefreshContentSize();
    }

    /// <summary>
    /// After the base refresh, the card is first moved over its sector anchor, then the portrait is
    /// resized; RefreshSize does not depend on position.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();

        RefreshPosition();
        RefreshSize();
    }

    /// <summary>
    /// Eliminated empires get no portrait. A known sector loads the faction model and binds it with
    /// both empires; an unknown sector loads the unknown model and binds without them. If loading
    /// returns null nothing is bound, so RefreshSize later skips resizing.
    /// </summary>
    private void BindPortrait()
    {
        if (PortraitDisplay != null)
        {
            if (this.InspectedGuiEmpire.Empire.HasBeenEliminated == true)
            {
                PortraitDisplay.AgeTransform.Visible = false;
            }
            else
            {
                PortraitDisplay.AgeTransform.Visible = true;

                if (this.EmpireSector.IsKnown == true)
                {
                    GameObject go = this.InspectedGuiEmpire.GuiFaction.LoadModel();

                    if (go != null)
                    {
                        PortraitDisplay.Bind(go, AnimationDataProvider, true, true, null, this.WatchingGuiEmpire.Empire, this.InspectedGuiEmpire.Empire);
                    }
                }
                else
                {
                    GameObject go = this.InspectedGuiEmpire.GuiFaction.LoadUnkownModel();

                    if (go != null)
                    {
                        PortraitDisplay.Bind(go, AnimationDataProvider, true, true);
                    }
                }
            }
        }
    }

    private void UnbindPortrait()
    {
        if (PortraitDisplay != null)
        {
            PortraitDisplay.Unbind();
        }
    }

    /// <summary>
    /// The attribute exposes this method in the Unity inspector's component context menu. It
    /// converts the sector anchor's global position to camera space and offsets the card by half
    /// its width and its full height; e.g. anchor (400, 300) and card 200x150 give a top-left of
    /// (300, 150).
    /// </summary>
    [ContextMenu("Refresh Position")]
    private void RefreshPosition()
    {
        Rect globalRect = EmpireSector.LeaderCardAnchor.GetGlobalPosition();
        Vector2 center = AgeScreen.LocalToCameraPoint(globalRect.position);

        center.x -= 0.5f * AgeTransform.Width;
        center.y -= AgeTransform.Height;

        AgeTransform.Position = new Rect(center, AgeTransform.Position.size);
    }

    /// <summary>
    /// Portrait size shrinks linearly with the sector's center angle: angle 90 and ratio 0.4 give 1
    /// - 0.5 * 0.4 = 0.8, so a 250x300 card gets a 200x240 portrait, and the context menu Y becomes
    /// 300 - 240 = 60, placing it in the space left above the portrait. At angle 0 the portrait
    /// fills the card.
    /// </summary>
    private void RefreshSize()
    {
        if (PortraitDisplay != null && PortraitDisplay.IsBinded)
        {
            float modifier = 1f - (EmpireSector.CenterAngle / 180f * EmpireSector.HologramSizeDiminishingReturnRatio);

            PortraitDisplay.AgeTransform.Width = AgeTransform.Width * modifier;
            PortraitDisplay.AgeTransform.Height = AgeTransform.Height * modifier;
            PortraitDisplay.AgeTransform.CenterOnParentHorizontally();

            ContextMenu.Y = AgeTransform.Height - PortraitDisplay.AgeTransform.Height;
        }
    }

    /// <summary>
    /// Alliance group shows only when the inspected empire belongs to an alliance.
    /// </summary>
    private void RefreshEmpireInfo()
    {
        EmpireColorBarImage.TintColor = this.InspectedGuiEmpire.Color;

        this.EmpireNameLabel.Text = this.InspectedGuiEmpire.GetLeaderName(this.WatchingGuiEmpire.Empire);
        this.EmpireIcon.Image = this.InspectedGuiEmpire.GetImageTexture(Gui.ImageSize.Medium, this.WatchingGuiEmpire.Empire);
        this.EmpireIcon.TintColor = this.InspectedGuiEmpire.Color;

        if (this.Alliance != null)
        {
            this.AllianceGroup.Visible = true;
            this.AllianceNameLabel.Text = this.Alliance.LocalizedName;
        }
        else
        {
            this.AllianceGroup.Visible = false;
        }
    }

    private void RefreshDiplomaticStatus()
    {
        // Icon, title and tint colour are all looked up by the relation state's name.
        this.DiplomaticStatusIcon.Image = Gui.GetTexture(this.DiplomaticRelation.State.Name, Gui.ImageSize.Medium);
        this.DiplomaticStatusLabel.Text = Gui.GetLocalizedTitle(this.DiplomaticRelation.State.Name);

        Color color = Gui.GetColor(this.DiplomaticRelation.State.Name);

        this.DiplomaticStatusLabel.TintColor = color;
        this.DiplomaticStatusIcon.TintColor = color;

        // A negative remaining-turn count means no countdown is shown; zero or more appends it,
        // e.g. " (3[turnColored])".
        int turnRemaining = this.DiplomaticRelation.GetRemainingTurn();
        if (turnRemaining >= 0)
        {
            this.DiplomaticStatusLabel.Text += string.Format(" ({0}[turnColored])", turnRemaining);
        }

        // Show pressure multiplier
        SimulationObject relationObject = (SimulationObject)inspectedDepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(WatchingGuiEmpire.Index);
        // At war the multiplier stays 0 and the label is hidden; otherwise the label shows only
        // for a non-zero multiplier.
        float pressureMultiplier = 0f;
        if (watchingDepartmentOfForeignAffairs.GetDiplomaticRelation(this.InspectedGuiEmpire.Index).State.IsWarState == false)
        {
            pressureMultiplier = relationObject.GetPropertyValue(SimulationProperties.Diplomacy.CurrentRelationMultiplier);
            this.DiplomaticStatusPressureLabel.Visible = pressureMultiplier != 0f;
        }
        else
        {
            this.DiplomaticStatusPressureLabel.Visible = false;
        }
        // Text is written even when hidden; a multiplier of 1.5 yields " x1.5 " followed by the
        // localized title.
        this.DiplomaticStatusPressureLabel.Text = string.Format(" {0}{1}{2}{3}", "x", pressureMultiplier, " ", Gui.Localize("%LeaderCardDiplomaticStatusPressureTitle"));
    }

    /// <summary>
    /// Chooses the war-exhaust or relation-pressure icon and title by the watching empire's war
    /// state, then formats the value. Positive and negative values get the pressure colours from
    /// DiplomacyScreen; zero keeps the default variable colour and shows "-" instead of a number.
    /// "#REVERT#" closes the colour key.
    /// </summary>
    private void RefreshPressure(float pressure)
    {
        ExtendedGuiElement geeRelationPressure = Gui.GetExtendedGuiElement((StaticString)DiplomacyScreen.PressureGuiElementName);
        ExtendedGuiElement geeWarExhaust = Gui.GetExtendedGuiElement((StaticString)DiplomacyScreen.WarExhaustGuiElementName);
        
        if (watchingDepartmentOfForeignAffairs.GetDiplomaticRelation(this.InspectedGuiEmpire.Index).State.IsWarState == true)
        {
            this.PressureImage.Texture = Gui.GetTexture(geeWarExhaust.Name, Gui.ImageSize.Small);
            this.PressureTitle.Text = Gui.Localize(geeWarExhaust.Title);
        }
        else
        {
            this.PressureImage.Texture = Gui.GetTexture(geeRelationPressure.Name, Gui.ImageSize.Small);
            this.PressureTitle.Text = Gui.Localize(geeRelationPressure.Title);
        }

        Color colorPressure = Gui.GetColor((StaticString)"ColorLabelVariable");
        if (pressure > 0)
        {
            colorPressure = DiplomacyScreen.GetPressureColor(this.WatchingGuiEmpire, this.InspectedGuiEmpire, true);
        }
        else if (pressure < 0)
        {
            colorPressure = DiplomacyScreen.GetPressureColor(this.WatchingGuiEmpire, this.InspectedGuiEmpire, false);
        }

        this.PressureLabel.Text = string.Format("{0}{1}{2} / [turn]", colorPressure.ToAgeHexaKey(true), (pressure != 0f ? pressure.ToString(1, false, true) : "-"), "#REVERT#");
    }

    /// <summary>
    /// Outside war, the description comes from GetReasonsFromPressure, which also sets the pressure
    /// value label as a side effect. At war this does nothing.
    /// </summary>
    private void RefreshPressureReasons()
    {
        if (watchingDepartmentOfForeignAffairs.GetDiplomaticRelation(this.InspectedGuiEmpire.Index).State.IsWarState == false)
        {
            string reasonsFromPressure = GetReasonsFromPressure(this.pressureTrendStaticString);
            this.PressureDescription.Text = reasonsFromPressure;
        }
    }

    /// <summary>
    /// Works only when a war instance opposes the two empires. It lists each non-zero war-points
    /// trend reason for the watching empire's role with an icon, coloured value and localized
    /// source, sums them, clamps the total to plus or minus WarExhaustTrendCap, and hands it to
    /// RefreshPressure.
    /// </summary>
    private void RefreshWarExhaustReasons()
    {
        IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
        Gui.AssertNotNull(diplomaticWarRepositoryService);

        WarInstance warInstance;
        if (diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires(this.WatchingGuiEmpire.Empire, this.InspectedGuiEmpire.Empire, out warInstance))
        {
            warExhaustSourcesCache.Clear();
            warInstance.GetWarPointsTrendReasons(warInstance.GetRole(this.WatchingGuiEmpire.Empire), warExhaustSourcesCache);

            string colorPositive = Gui.ColorizeText("[positiveImpactWhite]", DiplomacyScreen.GetPressureColor(this.WatchingGuiEmpire, this.InspectedGuiEmpire, true));
            string colorNegative = Gui.ColorizeText("[negativeImpactWhite]", DiplomacyScreen.GetPressureColor(this.WatchingGuiEmpire, this.InspectedGuiEmpire, false));
            string formatFromValues = Gui.Localize("%From");

            float finalValue = 0f;
            StringBuilder warExhaustSourceBuilder = new StringBuilder();
            foreach (KeyValuePair<StaticString, float> warExhaustSourceKVPair in warExhaustSourcesCache)
            {
                // Skip 0 pressure sources
                if (Math.Abs(warExhaustSourceKVPair.Value) < float.Epsilon)
                {
                    continue;
                }

                // Add new line if this isn't the first item
                if (warExhaustSourceBuilder.Length > 0)
                {
                    warExhaustSourceBuilder.AppendLine(string.Empty);
                }

                // Colour by sign: zero-or-positive uses the positive pressure colour.
                Color warExhaustColor = DiplomacyScreen.GetPressureColor(this.WatchingGuiEmpire, this.InspectedGuiEmpire, warExhaustSourceKVPair.Value >= 0);

                string pressureValueAsText = string.Empty;
                // Two formatted strings: one for display, one parsed back to a float. The icon
                // choice and the running sum use that parsed value rather than the raw float.
                string warExhaustSourceValueAsText = warExhaustSourceKVPair.Value.ToString(1, false, true);
                string warExhaustSourceValue = warExhaustSourceKVPair.Value.ToString(1, false, false);
                float warExhaustSourceValueAsFloat = float.Parse(warExhaustSourceValue);

                pressureValueAsText = Gui.ColorizeText(warExhaustSourceValueAsText, warExhaustColor);

                if (warExhaustSourceValueAsFloat < 0)
                {
                    warExhaustSourceBuilder.AppendFormat("{0} {1} {2} {3}", colorNegative, pressureValueAsText, formatFromValues, Gui.Localize((string)warExhaustSourceKVPair.Key));
                }
                else
                {
                    warExhaustSourceBuilder.AppendFormat("{0} {1} {2} {3}", colorPositive, pressureValueAsText, formatFromValues, Gui.Localize((string)warExhaustSourceKVPair.Key));
                }

                finalValue += warExhaustSourceValueAsFloat;
            }

            // Symmetric clamp; with a cap of 5, a total of 7 becomes 5 and -7 becomes -5.
            if (finalValue > 0)
            {
                finalValue = Mathf.Min(finalValue, WarInstance.WarExhaustTrendCap);
            }
            else if (finalValue < 0)
            {
                finalValue = Mathf.Max(finalValue, -WarInstance.WarExhaustTrendCap);
            }

            RefreshPressure(finalValue);
            this.PressureDescription.Text = warExhaustSourceBuilder.ToString();
        }
    }

    /// <summary>
    /// Reads the modifiers of targetProperty on the watching empire's diplomatic simulation object
    /// for the inspected empire, forces each value and operator visible, colours it by sign (a
    /// value of exactly 0 counts as negative), and appends one line per modifier. The summed
    /// ValueFloat is clamped with the watching empire's caps and sent to RefreshPressure before the
    /// text is returned.
    /// </summary>
    private string GetReasonsFromPressure(StaticString targetProperty)
    {
        SimulationObject relationObject = (SimulationObject)watchingDepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(this.InspectedGuiEmpire.Index);
        StringBuilder stringBuilder = new StringBuilder();
        SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
        List<EffectDescription> modifiers = new List<EffectDescription>();

        simulationEffectParser.ParseSimulationPropertyModifiers(relationObject, targetProperty, modifiers);
        Color colorPositive = DiplomacyScreen.GetPressureColor(this.WatchingGuiEmpire, this.InspectedGuiEmpire, true);
        Color colorNegative = DiplomacyScreen.GetPressureColor(this.WatchingGuiEmpire, this.InspectedGuiEmpire, false);
        float sum = 0f;
        for (int i = 0; i < modifiers.Count; i++)
        {
            modifiers[i].ForceValueHidden = false;
            modifiers[i].ForceOperatorHidden = false;
            modifiers[i].ValueColor = modifiers[i].ValueFloat > 0f ? colorPositive : colorNegative;
            modifiers[i].IconPrefix = modifiers[i].ValueFloat > 0f ? "[positiveImpactWhite]" : "[negativeImpactWhite]";
            modifiers[i].IconColor = modifiers[i].ValueFloat > 0f ? colorPositive : colorNegative;

            stringBuilder.AppendLine(modifiers[i].ToString());

            float value = 0f;
            string text = modifiers[i].Value.Replace("-", string.Empty);
            float.TryParse(text, out value);
            sum += modifiers[i].ValueFloat;
        }

        // The negative cap is applied with Max, so it acts as a lower bound: with capNegative -5 a
        // sum of -8 becomes -5. A zero sum is left as is.
        float capNegative = this.WatchingGuiEmpire.GetPressureTrendCap(this.InspectedGuiEmpire.Empire, true);
        float capPositive = this.WatchingGuiEmpire.GetPressureTrendCap(this.InspectedGuiEmpire.Empire, false);

        if (sum > 0f)
        {
            sum = Mathf.Min(sum, capPositive);
        }
        else if (sum < 0f)
        {
            sum = Mathf.Max(sum, capNegative);
        }

        RefreshPressure(sum);

        // Trailing newline characters from the last AppendLine are trimmed so the label has no
        // blank final line.
        string finalReasonResult = stringBuilder.ToString().TrimEnd(new char[] { '\n', '\r' });
        return finalReasonResult;
    }

    /// <summary>
    /// Attitude is shown only for AI-controlled inspected empires, phrased toward the watching
    /// empire's leader. The null check lets the attitude event arrive with no inspected empire
    /// without throwing.
    /// </summary>
    private void RefreshAttitude()
    {
        if (this.InspectedGuiEmpire != null)
        {
            if (this.InspectedGuiEmpire.Empire.IsControlledByAI == true)
            {
                this.AttitudeGroup.Visible = true;
                this.AttitudeLabel.Text = this.InspectedGuiEmpire.GetLocalizedAttitudeNameWith(this.WatchingGuiEmpire.Empire);
                this.AttitudeTowardsLabel.Text = Gui.Localize("%LeaderCardAttitudeTowardsTitle", this.WatchingGuiEmpire.GetLeaderName(this.WatchingGuiEmpire.Empire, false, true));
            }
            else
            {
                this.AttitudeGroup.Visible = false;
            }
        }
    }

    /// <summary>
    /// One to four abilities use the small table, five or more the large one; the unused table is
    /// hidden. After filling and arranging children, the group height is set to the visible table's
    /// bottom (Y plus height). No abilities hides the whole group.
    /// </summary>
    private void RefreshDiplomaticAbilities()
    {
        ReadOnlyCollection<DiplomaticAbility> diplomaticAbilities = this.WatchingGuiEmpire.GetDiplomaticAbilities(this.InspectedGuiEmpire.Empire, true);

        if (diplomaticAbilities.Count > 0)
        {
            this.DiplomaticAbilitiesGroup.Visible = true;

            if (diplomaticAbilities.Count > 4)
            {
                this.DiplomaticAbilitiesTableSmall.Visible = false;
                this.DiplomaticAbilitiesTableLarge.Visible = true;
                this.DiplomaticAbilitiesTableLarge.ReserveChildren(diplomaticAbilities.Count, this.DiplomaticAbilityItemPrefab, "DiplomaticAbilityItem");
                this.DiplomaticAbilitiesTableLarge.RefreshChildrenIList(diplomaticAbilities, this.BindDiplomaticAbility);                
                this.DiplomaticAbilitiesTableLarge.ArrangeChildren();

                this.DiplomaticAbilitiesGroup.Height = this.DiplomaticAbilitiesTableLarge.Y + this.DiplomaticAbilitiesTableLarge.Height;
            }
            else
            {
                this.DiplomaticAbilitiesTableSmall.Visible = true;
                this.DiplomaticAbilitiesTableLarge.Visible = false;
                this.DiplomaticAbilitiesTableSmall.ReserveChildren(diplomaticAbilities.Count, this.DiplomaticAbilityItemPrefab, "DiplomaticAbilityItem");
                this.DiplomaticAbilitiesTableSmall.RefreshChildrenIList(diplomaticAbilities, this.BindDiplomaticAbility);                
                this.DiplomaticAbilitiesTableSmall.ArrangeChildren();

                this.DiplomaticAbilitiesGroup.Height = this.DiplomaticAbilitiesTableSmall.Y + this.DiplomaticAbilitiesTableSmall.Height;
            }
        }
        else
        {
            this.DiplomaticAbilitiesGroup.Visible = false;
        }
    }

    /// <summary>
    /// Inner groups are arranged before the table that contains them. ContentTable is arranged
    /// again after the status group so the height read below reflects both. The menu height is the
    /// table height plus its top and bottom pixel margins.
    /// </summary>
    private void RefreshContentSize()
    {
        this.PressureGroup.ArrangeChildren();
        this.TributeGroup.ArrangeChildren();
        this.ContentTable.ArrangeChildren();

        this.DiplomaticStatusGroup.ArrangeChildren();
        this.ContentTable.ArrangeChildren();

        this.ContextMenu.Height = this.ContentTable.Height + this.ContentTable.PixelMarginTop + this.ContentTable.PixelMarginBottom;
    }

    /// <summary>
    /// Link size is the absolute distance from the target's center to the context menu's position
    /// in local coordinates; e.g. target X 100, width 40 and menu X 20 give width 100 and left
    /// offset -100.
    /// </summary>
    private void SetLinkPositionFrom2D(AgeTransform targetTransform, bool animate = false)
    {
        float endHeight = Mathf.Abs((targetTransform.Y + (targetTransform.Height / 2)) - this.ContextMenu.Y);
        float endWidth = Mathf.Abs((targetTransform.X + (targetTransform.Width / 2)) - this.ContextMenu.X);
        float endLeftOffset = -endWidth;

        if (animate)
        {
            AnimateLink(endWidth, endHeight, endLeftOffset);
        }
        else
        {
            this.Link.Height = endHeight;
            this.Link.Width = endWidth;
            this.Link.PixelOffsetLeft = -endWidth;
        }
    }

    /// <summary>
    /// Same as the 2D variant, but the target center is taken from its global rect and converted to
    /// camera space before measuring against the menu's global position.
    /// </summary>
    private void SetLinkPositionFrom3D(AgeTransform targetTransform, bool animate = false)
    {
        Rect rect = targetTransform.GetGlobalPosition();
        Vector2 windowCenter = AgeScreen.LocalToCameraPoint(new Vector2(rect.position.x + (rect.width / 2), rect.position.y + (rect.height / 2)));
        float endHeight = Mathf.Abs(windowCenter.y - this.ContextMenu.GetGlobalPosition().y);
        float endWidth = Mathf.Abs(windowCenter.x - this.ContextMenu.GetGlobalPosition().x);
        float endLeftOffset = -endWidth;

        if (animate)
        {
            AnimateLink(endWidth, endHeight, endLeftOffset);
        }
        else
        {
            this.Link.Height = endHeight;
            this.Link.Width = endWidth;
            this.Link.PixelOffsetLeft = -endWidth;
        }
    }

    /// <summary>
    /// Each modifier starts from the link's current width, height and left offset, so a new
    /// animation continues from wherever the previous one left the link.
    /// </summary>
    private void AnimateLink(float endWidth, float endHeight, float endLeftOffset)
    {
        this.LinkModifierPosition.StartWidth = Link.Width;
        this.LinkModifierPosition.EndWidth = endWidth;
        this.LinkModifierPosition.StartHeight = Link.Height;
        this.LinkModifierPosition.EndHeight = endHeight;
        this.LinkModifierAnchor.StartLeftOffset = Link.PixelOffsetLeft;
        this.LinkModifierAnchor.EndLeftOffset = endLeftOffset;

        this.Link.StartAllModifiers(true);
    }

    /// <summary>
    /// Table items without a DiplomaticAbilityItem component are left unbound.
    /// </summary>
    private void BindDiplomaticAbility(AgeTransform tableItem, DiplomaticAbility diplomaticAbility, int index)
    {
        DiplomaticAbilityItem diplomaticAbilityItem = tableItem.GetComponent<DiplomaticAbilityItem>();

        if (diplomaticAbilityItem != null)
        {
            diplomaticAbilityItem.Bind(diplomaticAbility, this.InspectedGuiEmpire);
        }
    }

    /// <summary>
    /// Footer text depends on the swap mode given to Bind.
    /// </summary>
    private void RefreshClickGroup()
    {
        this.ClickLabel.Text = this.IsInSwapMode == true ? Gui.Localize("%LeaderCardClickToSwapTitle") : Gui.Localize("%LeaderCardClickToNegotiateTitle");
    }

    /// <summary>
    /// Each mouse callback does nothing without a client. Hover also snaps the link back to the
    /// portrait without animation.
    /// </summary>
    private void OnMouseEnterCb(GameObject obj = null)
    {
        if (Client != null)
        {
            Client.SendMessage("OnHoverEmpireSector", this.EmpireSector);
            SetLinkPositionFrom2D(PortraitDisplay.AgeTransform);
        }
    }

    private void OnMouseLeaveCb(GameObject obj = null)
    {
        if (Client != null)
        {
            Client.SendMessage("OnLeaveEmpireSector", this.EmpireSector);
        }
    }

    private void OnClickCardCb(GameObject obj = null)
    {
        if (Client != null)
        {
            Client.SendMessage("OnClickEmpireSector", this.EmpireSector);
        }
    }

    /// <summary>
    /// Raised by the bound relation; only the attitude section depends on it.
    /// </summary>
    private void DiplomaticRelation_AttitudeChange(object sender, EventArgs e)
    {
        RefreshAttitude();
    }

    /// <summary>
    /// A rename changes the alliance label, so the content table is re-arranged to fit the new
    /// text.
    /// </summary>
    private void Alliance_OnRename(object sender, EventArgs e)
    {
        RefreshEmpireInfo();
        this.ContentTable.ArrangeChildren();
    }
}
