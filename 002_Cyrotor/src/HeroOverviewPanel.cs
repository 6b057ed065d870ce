/*
 * Combines a ship design overview, a detailed hero card and a skill tree panel for one hero. Bind
 * stores the ship design and binds the card and the skill tree at once. The ship design panel is
 * only bound when showing starts and is unbound when hiding starts. The skill tree is hidden only
 * at the end of the hide.
 */
using System.Collections;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Simulation;

public class HeroOverviewPanel : GuiPanel
{
    #region Editor variables

    public ShipDesignOverviewPanel ShipDesignOverviewPanel;

    public HeroDetailedCard HeroInspectionCard;

    public SkillTreeBasePanel SkillTreeOverviewPanel;

    public AnimatedPortraitPresetRef PortraitPresetRef;
    #endregion
    
    public GuiShipDesign GuiShipDesign { get; set; }

    /// <summary>
    /// When ship changes are not allowed, the title gets a localized read-only suffix in
    /// parentheses.
    /// </summary>
    public void Bind(GuiHero guiHero, GuiShipDesign guiShipDesign, bool allowShipChanges, bool allowSkillsChanges)
    {
        this.GuiShipDesign = guiShipDesign;

        this.SkillTreeOverviewPanel.Bind(guiHero, allowSkillsChanges);
        this.HeroInspectionCard.Bind(guiHero, false, true);
        this.HeroInspectionCard.BindPortrait(PortraitPresetRef);
        this.ShipDesignOverviewPanel.TitleLabel.Text = Gui.Localize("%HeroInspectionShipDesignTitle");
        if (!allowShipChanges)
        {
            this.ShipDesignOverviewPanel.TitleLabel.Text += " (" + Gui.Localize(ShipDesignModalWindow.ReadOnlyLocalization) + ")";
        }
    }

    public void Unbind()
    {
        this.SkillTreeOverviewPanel.Unbind();
        this.HeroInspectionCard.UnbindPortrait();
        this.HeroInspectionCard.Unbind();

        this.GuiShipDesign = null;
    }

    /// <summary>
    /// Loads the ship design and skill tree panels after this panel's own Load.
    /// </summary>
    public override void Load()
    {
        base.Load();

        this.ShipDesignOverviewPanel.Load();
        this.SkillTreeOverviewPanel.Load();
    }

    /// <summary>
    /// Forwards game creation to the ship design panel and waits until it completes.
    /// </summary>
    public IEnumerator OnGameCreated()
    {
        yield return this.ShipDesignOverviewPanel.OnGameCreated();
    }

    public void OnGameReleasing()
    {
        this.ShipDesignOverviewPanel.OnGameReleasing();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // The stored GuiShipDesign is bound here rather than in Bind, so the design in place when
        // showing starts is the one displayed.
        this.ShipDesignOverviewPanel.BindShipDesign(this.GuiShipDesign, true);
        this.ShipDesignOverviewPanel.Show(true);

        this.SkillTreeOverviewPanel.Show(true);

        this.ShipDesignOverviewPanel.RefreshNow();
        this.HeroInspectionCard.Refresh();
        this.SkillTreeOverviewPanel.RefreshNow();
    }

    /// <summary>
    /// A regular refresh only updates the hero card; the two sub-panels were refreshed when showing
    /// began.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();

        this.HeroInspectionCard.Refresh();
    }

    /// <summary>
    /// The ship design panel is unbound and hidden as soon as hiding begins.
    /// </summary>
    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);

        this.ShipDesignOverviewPanel.Unbind();
        this.ShipDesignOverviewPanel.Hide(true);
    }

    /// <summary>
    /// The skill tree is hidden before the base end-of-hide handling runs.
    /// </summary>
    protected override void OnEndHide()
    {
        this.SkillTreeOverviewPanel.Hide(true);

        base.OnEndHide();
    }
    #pragma warning restore 618
}
