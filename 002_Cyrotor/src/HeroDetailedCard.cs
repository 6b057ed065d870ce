/*
 * A hero card that fills optional sections (name and portrait, definition, experience, health,
 * skills, assignment, description, ship) from a bound GuiHero, each section switched on by a
 * public Display flag. Bind subscribes to the hero's skill, assignment, property and rename
 * events, and each of them redraws the card through Refresh or, for a rename, through the
 * name-and-portrait section. Unbind removes those subscriptions and releases tooltip data; Bind
 * calls it first whenever a hero is already bound. The animated portrait is bound separately
 * through BindPortrait and UnbindPortrait. Clicks go to caller-supplied delegates. In god mode,
 * the experience, cooldown and health callbacks post OrderSetHeroProperties orders, and the card
 * refreshes once each order is processed.
 */
using System;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using Base.Simulation.Game.Orders.DepartmentOfEducation;
public class HeroDetailedCard : GuiBehaviour
{
    /// <summary>
    /// Position given by the caller through the delegate-taking Bind; otherwise left at its last
    /// value.
    /// </summary>
    public int CardIndex
    {
        get;
        private set;
    }
    public GuiHero GuiHero
    {
        get;
        private set;
    }
    /// <summary>
    /// The delegates are stored after the core Bind because that Bind may call Unbind, which sets
    /// selectionDelegate to null; storing them first would lose the selection callback on a rebind.
    /// </summary>
    public void Bind(GuiHero guiHero, HeroDetailedCard.SelectionDelegate selectionDelegate, HeroDetailedCard.SelectionDelegate doubleClickDelegate, int index, bool highlight = false, bool enableAssignmentLocationButton = false)
    {
        this.CardIndex = index;
        this.Bind(guiHero, highlight, enableAssignmentLocationButton);
        this.selectionDelegate = selectionDelegate;
        this.doubleClickDelegate = doubleClickDelegate;
    }
    public void Bind(GuiHero guiHero, bool highlight = false, bool enableAssignmentLocationButton = false)
    {
        // Unsubscribes from the previously bound hero so its events no longer refresh this card.
        if (this.GuiHero != null)
        {
            this.Unbind();
        }
        // A GuiHero without a Hero gets no event subscriptions, so the card only changes through
        // explicit Refresh calls.
        if (guiHero.Hero != null)
        {
            guiHero.Hero.SkillsUpdated += new CollectionChangeEventHandler(this.Hero_SkillsUpdated);
            guiHero.Hero.OnAssigned += new EventHandler(this.Hero_OnAssigned);
            guiHero.Hero.HeroPropertyChange += new EventHandler<EventArgs>(this.Hero_HeroPropertyChange);
            guiHero.Hero.OnRenamed += new Action(this.Hero_OnRenameCb);
        }
        // These wrappers come from the hero definition alone, so they exist even when Hero is
        // null; RefreshDefinition reads all three.
        this.guiHeroPropertyAffinity = new GuiHeroProperty(guiHero.HeroDefinition.AffinityReference, "CategoryHeroAffinity");
        this.guiHeroPropertyClass = new GuiHeroProperty(guiHero.HeroDefinition.ClassReference, "CategoryHeroClass");
        this.guiHeroPropertyPolitics = new GuiHeroProperty(guiHero.HeroDefinition.PoliticsReference, "CategoryHeroPolitics");
        this.GuiHero = guiHero;
        if (this.DisplaySkills)
        {
            this.HeroMasteryPanel.Bind(guiHero);
            this.HeroMasteryPanel.Refresh();
        }
        // The highlight target is registered under the hero's localized name only when all these
        // are present; Unbind unregisters it.
        if (highlight && null != this.HighlightTarget && null != this.GuiHero.Hero && !string.IsNullOrEmpty(this.GuiHero.Hero.LocalizedName) && this.ContentModifier != null)
        {
            this.HighlightTarget.Specify(this.GuiHero.Hero.LocalizedName);
        }
        // Read by RefreshAssignment to decide whether the assignment group is enabled.
        this.enableAssignmentLocationButton = enableAssignmentLocationButton;
    }
    /// <summary>
    /// Needs GuiHero to be bound. The static portrait image is shown by default and hidden only
    /// once the model loads and the animated display is bound; with no PortraitDisplay, the static
    /// image stays.
    /// </summary>
    public void BindPortrait(AnimatedPortraitPresetRef overridePreset = null)
    {
        this.UnbindPortrait();
        this.PortraitImage.AgeTransform.Visible = true;
        if (this.PortraitDisplay != null)
        {
            GameObject gameObject = this.GuiHero.LoadModel();
            if (gameObject != null)
            {
                bool shouldInstantiateScene = true;
                bool blendSkeleton = true;
                this.PortraitDisplay.AgeTransform.Visible = true;
                this.PortraitDisplay.Bind(gameObject, this.GuiHero.Hero, shouldInstantiateScene, blendSkeleton, overridePreset, null, null);
                this.PortraitImage.AgeTransform.Visible = false;
            }
            else
            {
                this.PortraitDisplay.AgeTransform.Visible = false;
            }
        }
    }
    /// <summary>
    /// Removing handlers built with new delegate instances works because C# delegates compare equal
    /// when they wrap the same method on the same target.
    /// </summary>
    public void Unbind()
    {
        if (null != this.HighlightTarget)
        {
            this.HighlightTarget.Unregister();
        }
        if (this.HeroTooltip != null)
        {
            this.HeroTooltip.ReleaseData();
        }
        if (this.GuiHero != null && this.GuiHero.Hero != null)
        {
            this.GuiHero.Hero.SkillsUpdated -= new CollectionChangeEventHandler(this.Hero_SkillsUpdated);
            this.GuiHero.Hero.OnAssigned -= new EventHandler(this.Hero_OnAssigned);
            this.GuiHero.Hero.HeroPropertyChange -= new EventHandler<EventArgs>(this.Hero_HeroPropertyChange);
            this.GuiHero.Hero.OnRenamed -= new Action(this.Hero_OnRenameCb);
        }
        if (this.DisplaySkills && this.HeroMasteryPanel != null)
        {
            this.HeroMasteryPanel.Unbind();
        }
        this.guiHeroPropertyAffinity = null;
        this.guiHeroPropertyPolitics = null;
        this.guiHeroPropertyClass = null;
        if (this.AffinityTooltip != null)
        {
            this.AffinityTooltip.ReleaseData();
        }
        if (this.ClassTooltip != null)
        {
            this.ClassTooltip.ReleaseData();
        }
        if (this.PoliticsTooltip != null)
        {
            this.PoliticsTooltip.ReleaseData();
        }
        this.selectionDelegate = null;
        this.GuiHero = null;
    }
    public void UnbindPortrait()
    {
        if (this.PortraitDisplay != null)
        {
            this.PortraitDisplay.Unbind();
        }
    }
    /// <summary>
    /// Needs a bound GuiHero; each section runs only when its Display flag is set, so disabled
    /// sections keep whatever they last showed.
    /// </summary>
    public void Refresh()
    {
        if (this.Toggle != null)
        {
            this.Toggle.OnResetInteraction();
        }
        if (this.DisplayNameAndImage)
        {
            this.RefreshNameAndImage();
        }
        if (this.DisplayDefinition)
        {
            this.RefreshDefinition();
        }
        if (this.DisplayExperience)
        {
            this.RefreshExperience();
        }
        if (this.DisplayHealth)
        {
            // The injured element's title is used as a format string with the remaining recovery
            // turns as its argument; the healthy title is shown as is.
            GuiElement guiElement = (!this.GuiHero.IsInjured) ? Gui.GetGuiElement("HeroCardHealthy") : Gui.GetGuiElement("HeroCardInjured");
            if (this.GuiHero.IsInjured)
            {
                this.HealthLabel.Text = Gui.Localize(guiElement.Title, new object[]
                {
                    this.GuiHero.HeroRecoveryTurns.ToString()
                });
            }
            else
            {
                this.HealthLabel.Text = guiElement.Title;
            }
            this.HealthIcon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
            if (this.HasTooltips && this.HealthTooltip != null)
            {
                this.HealthTooltip.Content = guiElement.Description;
            }
        }
        if (this.DisplayAssignment)
        {
            this.RefreshAssignment();
        }
        if (this.DisplayDescription)
        {
            this.DescriptionLabel.Text = this.GuiHero.Description;
            this.DescriptionScrollview.ResetUp();
        }
        if (this.DisplayShip)
        {
            this.ShipImage.Image = Gui.GetTexture(this.GuiHero.ShipDesign.HullGuiElementName, Gui.ImageSize.Large, null);
            this.ShipTitle.Text = this.GuiHero.ShipDesign.LocalizedName;
            // The recruitment-design tooltip is set up only while the hero has no ship.
            if (this.HasTooltips && this.ShipTooltip != null && this.GuiHero.Ship == null)
            {
                GuiShipDesign guiShipDesign = new GuiShipDesign(this.GuiHero.ShipDesign);
                this.ShipTooltip.Class = "ShipDesignHeroRecruitement";
                this.ShipTooltip.Content = guiShipDesign.Name;
                this.ShipTooltip.Target = guiShipDesign;
                this.ShipTooltip.Context = Gui.PlayerEmpire;
            }
        }
        // Points the hero tooltip at the current GuiHero on every refresh, because Unbind releases
        // its data.
        if (this.HasTooltips && this.HeroTooltip != null)
        {
            this.HeroTooltip.Target = this.GuiHero;
        }
    }
    private void RefreshNameAndImage()
    {
        this.NameLabel.Text = this.GuiHero.Title;
        this.PortraitImage.Image = this.GuiHero.GetImage("Medium");
    }
    private void RefreshDefinition()
    {
        GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(this.GuiHero.HeroDefinition.Politics);
        // The leader line is hidden first and shown only when the senator of the hero's politics
        // is represented by this very hero.
        if (this.PoliticalLeaderLine != null)
        {
            this.PoliticalLeaderLine.Visible = false;
            if (guiPolitics.Senator != null && guiPolitics.Senator.RepresentativeHero == this.GuiHero.Hero)
            {
                this.PoliticalLeaderLine.Visible = true;
            }
        }
        this.AffinityLabel.Text = this.guiHeroPropertyAffinity.Title;
        this.PoliticsLabel.Text = this.guiHeroPropertyPolitics.Title;
        // Both the label and the icon for politics are tinted with the politics color.
        this.PoliticsLabel.TintColor = guiPolitics.Color;
        this.ClassLabel.Text = this.guiHeroPropertyClass.Title;
        this.AffinityIcon.Image = this.guiHeroPropertyAffinity.GetImage("Small");
        this.PoliticsIcon.Image = this.guiHeroPropertyPolitics.GetImage("Small");
        this.PoliticsIcon.TintColor = guiPolitics.Color;
        this.ClassIcon.Image = this.guiHeroPropertyClass.GetImage("Small");
        if (this.HasTooltips)
        {
            if (this.AffinityTooltip != null)
            {
                this.AffinityTooltip.Class = this.guiHeroPropertyAffinity.TooltipClass;
                this.AffinityTooltip.Content = string.Empty;
                this.AffinityTooltip.Target = this.guiHeroPropertyAffinity;
            }
            if (this.PoliticsTooltip != null)
            {
                this.PoliticsTooltip.Class = guiPolitics.TooltipClass;
                this.PoliticsTooltip.Content = string.Empty;
                this.PoliticsTooltip.Target = guiPolitics;
                this.PoliticsTooltip.Anchor = null;
                this.PoliticsTooltip.AnchorMode = AgeTooltipAnchorMode.Manual;
            }
            if (this.ClassTooltip)
            {
                this.ClassTooltip.Class = this.guiHeroPropertyClass.TooltipClass;
                this.ClassTooltip.Content = string.Empty;
                this.ClassTooltip.Target = this.guiHeroPropertyClass;
            }
        }
    }
    /// <summary>
    /// Both values are truncated to int before display. For example, 45.7 of 100 shows "45/100" and
    /// feeds 45 and 100 to the gauge.
    /// </summary>
    private void RefreshExperience()
    {
        int experience = (int)this.GuiHero.Experience;
        int requiredExperience = (int)this.GuiHero.NextLevelRequestedExperience;
        this.ExperienceGauge.Refresh(experience, requiredExperience);
        this.ExperienceLabel.Text = string.Format("{0}/{1}", experience, requiredExperience);
        this.LevelLabel.Text = this.GuiHero.Level.ToString();
        if (this.UnspentSkillsGroup != null)
        {
            int availableSkillPoints = this.GuiHero.AvailableSkillPoints;
            // The unspent skill badge appears only with at least one available point.
            this.UnspentSkillsGroup.Visible = (availableSkillPoints > 0);
            if (this.UnspentSkillsGroup.Visible)
            {
                this.UnspentSkillsValue.Text = availableSkillPoints.ToString();
                // The badge sits on the side opposite the gauge fill: 30/100 gives 0.3, so it
                // attaches left; 60/100 gives 0.6, so it attaches right.
                float gaugeFill = experience / (float)requiredExperience;
                this.UnspentSkillsValue.AgeTransform.AttachLeft = (gaugeFill < 0.5f);
                this.UnspentSkillsValue.AgeTransform.AttachRight = (gaugeFill >= 0.5f);
            }
        }
    }
    private void RefreshAssignment()
    {
        float upkeep = this.GuiHero.Upkeep;
        // Upkeep of 10 or more is formatted with precision 0 and smaller values with precision 1,
        // e.g. 12.4 passes 0 and 7.25 passes 1.
        this.UpkeepLabel.Text = ((upkeep >= 10f) ? upkeep.ToString(0, false, false) : upkeep.ToString(1, false, false));
        if (this.AssignmentGroup != null)
        {
            // The location button group is enabled only when Bind allowed it and the hero is
            // currently assigned.
            this.AssignmentGroup.Enable = (this.enableAssignmentLocationButton && this.GuiHero.IsAssigned);
        }
        this.AssignmentLabel.Text = this.GuiHero.AssignmentName;
        GuiElement assignmentGuiElement = this.GuiHero.AssignmentGuiElement;
        // With no assignment element, the icon and tooltip keep their previous contents; the label
        // above is still updated.
        if (assignmentGuiElement != null)
        {
            this.AssignmentIcon.Image = Gui.GetTexture(assignmentGuiElement, Gui.ImageSize.Small, null);
            if (this.HasTooltips && this.AssignmentTooltip != null)
            {
                this.AssignmentTooltip.Content = assignmentGuiElement.Description;
            }
        }
        // The cooldown widget is shown only for a positive cooldown, with the turn count in its
        // label.
        int assignmentCooldown = this.GuiHero.AssignmentCooldown;
        if (assignmentCooldown > 0)
        {
            this.CooldownLabel.Text = assignmentCooldown.ToString();
            this.Cooldown.Visible = true;
        }
        else
        {
            this.Cooldown.Visible = false;
        }
    }
    /// <summary>
    /// Flips the toggle state even without a selection delegate; the delegate call and the sound
    /// happen only when a delegate was supplied.
    /// </summary>
    private void OnSwitchCb(GameObject gameObject = null)
    {
        if (this.Toggle != null)
        {
            this.Toggle.State = !this.Toggle.State;
        }
        if (this.selectionDelegate != null)
        {
            this.selectionDelegate(this);
            Gui.PlaySound(1022530662u);
        }
    }
    private void OnDoubleClickCb(GameObject gameObject = null)
    {
        if (this.doubleClickDelegate != null)
        {
            this.doubleClickDelegate(this);
        }
    }
    /// <summary>
    /// Acts only in god mode on a card with a real Hero; the order sets experience to the next
    /// level's requirement and leaves the other two properties null.
    /// </summary>
    private void OnExperienceCb()
    {
        if (this.GuiHero == null || this.GuiHero.Hero == null)
        {
            return;
        }
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            OrderSetHeroProperties order = new OrderSetHeroProperties(this.GuiHero.Hero.Empire.Index, this.GuiHero.Hero, new float?(this.GuiHero.Hero.NextLevelRequestedExperience), null, null);
            Ticket ticket;
            Gui.GetActivePlayerController().PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
        }
    }
    /// <summary>
    /// In god mode, posts an order whose second property is 0 and whose first and third are null,
    /// then refreshes when it is processed.
    /// </summary>
    private void OnCooldownCb()
    {
        if (this.GuiHero == null || this.GuiHero.Hero == null)
        {
            return;
        }
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            OrderSetHeroProperties order = new OrderSetHeroProperties(this.GuiHero.Hero.Empire.Index, this.GuiHero.Hero, null, new float?(0f), null);
            Ticket ticket;
            Gui.GetActivePlayerController().PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
        }
    }
    /// <summary>
    /// In god mode, each click adds 25 to health while it is below 100, and once it reaches 100 or
    /// more the next click sends 0, so it cycles 0, 25, 50, 75, 100, then 0.
    /// </summary>
    private void OnHealthCb()
    {
        if (this.GuiHero == null || this.GuiHero.Hero == null)
        {
            return;
        }
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            OrderSetHeroProperties order;
            if (this.GuiHero.Hero.Health < 100f)
            {
                order = new OrderSetHeroProperties(this.GuiHero.Hero.Empire.Index, this.GuiHero.Hero, null, null, new float?(this.GuiHero.Hero.Health + 25f));
            }
            else
            {
                order = new OrderSetHeroProperties(this.GuiHero.Hero.Empire.Index, this.GuiHero.Hero, null, null, new float?(0f));
            }
            Ticket ticket;
            Gui.GetActivePlayerController().PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
        }
    }
    /// <summary>
    /// Binds the current hero into the inspection window before showing it.
    /// </summary>
    private void OnInspectClickedCb(GameObject sender = null)
    {
        HeroInspectionModalWindow window = Gui.GuiService.GetWindow<HeroInspectionModalWindow>(true);
        window.Bind(this.GuiHero);
        Gui.GuiService.ShowWindow<HeroInspectionModalWindow>(false);
    }
    /// <summary>
    /// Logs a warning and does nothing for an unassigned hero; otherwise moves the galaxy overview
    /// to the assignation's position when one exists.
    /// </summary>
    private void OnShowAssignmentLocationCb(GameObject obj = null)
    {
        if (!this.GuiHero.IsAssigned)
        {
            Gui.LogWarning("Trying to show location of a unassigned hero.");
            return;
        }
        if (this.GuiHero.Hero.Role.Assignation != null)
        {
            Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.GuiHero.Hero.Role.Assignation.GetGalaxyPosition());
        }
    }
    private void OnOrderProcessed(object sender, EventArgs args)
    {
        this.Refresh();
    }
    private void Hero_SkillsUpdated(object sender, CollectionChangeEventArgs e)
    {
        this.Refresh();
    }
    private void Hero_OnAssigned(object sender, EventArgs e)
    {
        this.Refresh();
    }
    private void Hero_HeroPropertyChange(object sender, EventArgs e)
    {
        this.Refresh();
    }
    /// <summary>
    /// A rename redraws only the name and portrait image, not the whole card.
    /// </summary>
    private void Hero_OnRenameCb()
    {
        if (this.DisplayNameAndImage)
        {
            this.RefreshNameAndImage();
        }
    }
    /// <summary>
    /// Inspector-assigned widgets. Toggle, PortraitDisplay, PoliticalLeaderLine,
    /// UnspentSkillsGroup, AssignmentGroup, HighlightTarget and the tooltips are checked for null
    /// before use.
    /// </summary>
    public AgeControlToggle Toggle;
    public AgeModifierSet ContentModifier;
    public AgePrimitiveImage PortraitImage;
    public AgePrimitiveLabel NameLabel;
    public AnimatedPortraitDisplay PortraitDisplay;
    public AgeTransform PoliticalLeaderLine;
    public AgePrimitiveLabel PoliticalLeaderLabel;
    public AgePrimitiveLabel ClassLabel;
    public AgePrimitiveLabel PoliticsLabel;
    public AgePrimitiveLabel AffinityLabel;
    public AgePrimitiveImage ClassIcon;
    public AgePrimitiveImage PoliticsIcon;
    public AgePrimitiveImage AffinityIcon;
    public ProgressCircularGauge ExperienceGauge;
    public AgePrimitiveLabel ExperienceLabel;
    public AgePrimitiveLabel LevelLabel;
    public AgeTransform UnspentSkillsGroup;
    public AgePrimitiveLabel UnspentSkillsValue;
    public AgePrimitiveImage HealthIcon;
    public AgePrimitiveLabel HealthLabel;
    public HeroMasteryPanel HeroMasteryPanel;
    public AgePrimitiveLabel UpkeepLabel;
    public AgeTransform AssignmentGroup;
    public AgePrimitiveLabel AssignmentLabel;
    public AgePrimitiveImage AssignmentIcon;
    public AgeTransform Cooldown;
    public AgePrimitiveLabel CooldownLabel;
    public bool DisplayDescription;
    public AgeControlScrollView DescriptionScrollview;
    public AgePrimitiveLabel DescriptionLabel;
    public bool DisplayShip;
    public AgePrimitiveImage ShipImage;
    public AgePrimitiveLabel ShipTitle;
    public AgeTooltip HeroTooltip;
    public AgeTooltip ClassTooltip;
    public AgeTooltip PoliticsTooltip;
    public AgeTooltip AffinityTooltip;
    public AgeTooltip AssignmentTooltip;
    public AgeTooltip HealthTooltip;
    public AgeTooltip ShipTooltip;
    public GuiHighlightBaseTarget HighlightTarget;
    /// <summary>
    /// Cleared by Unbind, so the delegate-taking Bind must be called again to restore selection
    /// after a rebind.
    /// </summary>
    private HeroDetailedCard.SelectionDelegate selectionDelegate;
    private HeroDetailedCard.SelectionDelegate doubleClickDelegate;
    private GuiHeroProperty guiHeroPropertyAffinity;
    private GuiHeroProperty guiHeroPropertyPolitics;
    private GuiHeroProperty guiHeroPropertyClass;
    private bool enableAssignmentLocationButton;
    /// <summary>
    /// Each Display flag gates one section in Refresh; DisplaySkills also gates binding and
    /// unbinding of HeroMasteryPanel. HasTooltips gates tooltip writes in Refresh, but Unbind
    /// releases tooltip data whatever its value.
    /// </summary>
    public bool DisplayNameAndImage = true;
    public bool DisplayDefinition = true;
    public bool DisplayExperience = true;
    public bool DisplayHealth = true;
    public bool DisplaySkills = true;
    public bool DisplayAssignment = true;
    public bool HasTooltips = true;
    public delegate void DoubleClickDelegate(HeroDetailedCard card);
    public delegate void SelectionDelegate(HeroDetailedCard card);
}
