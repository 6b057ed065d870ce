/*
 * Lists one line per hero mastery definition, each bound to the current hero, and rebuilds the
 * list when that hero's skills change. The definition names are read from the database on the
 * first Refresh and cached for the life of the panel. Bind moves the SkillsUpdated subscription
 * from the previous hero to the new one, and Unbind releases every line before unsubscribing.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class HeroMasteryPanel : GuiBehaviour
{
#pragma warning disable 618
    #region Editor fields
    public Transform MasteryLinePrefab;
    public AgeTransform MasteryLinesContainer;
    #endregion

    public GuiHero GuiHero { get; private set; }

    /// <summary>
    /// Detaches from the previous hero before attaching to the new one, so rebinding leaves a
    /// single subscription. A null GuiHero or a null Hero subscribes nothing.
    /// </summary>
    public void Bind(GuiHero guiHero)
    {
        if (this.GuiHero != null && this.GuiHero.Hero != null)
        {
            this.GuiHero.Hero.SkillsUpdated -= Hero_SkillsUpdated;
        }

        this.GuiHero = guiHero;

        if (this.GuiHero != null && this.GuiHero.Hero != null)
        {
            this.GuiHero.Hero.SkillsUpdated += Hero_SkillsUpdated;
        }
    }

    /// <summary>
    /// Child lines are unbound first, then Bind(null) drops the skills subscription.
    /// </summary>
    public void Unbind()
    {
        HeroMasteryLine[] heroMasteryLines = this.MasteryLinesContainer.GetComponentsInChildren<HeroMasteryLine>();
        for (int i = 0; i < heroMasteryLines.Length; i++)
        {
            heroMasteryLines[i].Unbind();
        }

        this.Bind(null);
    }

    public void Refresh()
    {
        // Only the first call queries the database; later calls reuse the cached names.
        if (this.heroClassDefinitionNames == null)
        {
            IDatabase<HeroMasteryDefinition> masteryDefinitionDatabase;
            
            masteryDefinitionDatabase = Databases.GetDatabase<HeroMasteryDefinition>(false);
            HeroMasteryDefinition[] heroMasteryDefinitions = masteryDefinitionDatabase.GetValues();
            this.heroClassDefinitionNames = new StaticString[heroMasteryDefinitions.Length];
            for (int i = 0; i < heroMasteryDefinitions.Length; i++)
            {
                this.heroClassDefinitionNames[i] = heroMasteryDefinitions[i].Name;
            }
        }

        // Reserves one child per definition, then binds and refreshes each line against the
        // current hero.
        this.MasteryLinesContainer.ReserveChildren(this.heroClassDefinitionNames.Length, MasteryLinePrefab, "HeroMasteryLine");
        this.MasteryLinesContainer.RefreshChildrenArray(this.heroClassDefinitionNames, (item, sender, index) =>
        {
            HeroMasteryLine heroMasteryLine = item.GetComponent<HeroMasteryLine>();
            if (heroMasteryLine != null)
            {
                heroMasteryLine.Bind(this.GuiHero, sender);
                heroMasteryLine.Refresh();
            }
        });
    }

    /// <summary>
    /// Does the same bind-and-refresh as the lambda in Refresh, for a single table item.
    /// </summary>
    private void RefreshMasteryLine(AgeTransform item, StaticString heroMasteryDefinition, int index)
    {
        HeroMasteryLine heroMasteryLine = item.GetComponent<HeroMasteryLine>();
        if (heroMasteryLine != null)
        {
            heroMasteryLine.Bind(this.GuiHero, heroMasteryDefinition);
            heroMasteryLine.Refresh();
        }
    }

    #region Callbacks
    private void Hero_SkillsUpdated(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        this.Refresh();
    }
    #endregion

    // Instance variables
    private StaticString[] heroClassDefinitionNames;
#pragma warning restore 618
}
