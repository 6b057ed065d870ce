/*
 * Groups sellable resources of one resource type under a tradable category for the trading screen.
 * RefreshGuiTradables must run before GuiFullTitle, because it creates or clears GuiTradables and
 * refills it with a GuiSalableResource for each matching resource that exists for the player.
 * IsValid checks the category definition's prerequisites against an empire.
 */
using Cyrotor;
using System.Collections.Generic;
using System.Linq;

public class GuiSalableSection : GuiWrapper, IGuiTradableSection
{
    public GuiSalableSection(TradableCategory tradableCategory, StaticString sectionName) : base((string)sectionName)
    {
        TradableCategory = tradableCategory;
        Gui.AssertNotNull(TradableCategory);
        TradableSectionGuiElement = guiElement as TradableSectionGuiElement;
        Gui.AssertNotNull(TradableSectionGuiElement);
    }

    public override string Description
    {
        get
        {
            // The localization key is the section element's description with "Salable" appended.
            return Gui.Localize(this.TradableSectionGuiElement.Description + "Salable");
        }
    }

    public override string Category
    {
        get
        {
            return "CategoryTradableCategory";
        }
    }

    public TradableSectionGuiElement TradableSectionGuiElement { get; set; }

    public TradableCategory TradableCategory { get; set; }

    public List<IGuiTradable> GuiTradables { get; set; }

    public bool IsValid(Empire empire, List<FailureInfo> failureInfos)
    {
        // The empire's simulation object is both the prerequisite subject and the registered
        // interpreter context entry.
        Cyrotor.Unity.Framework.PrerequisiteContext prerequisiteContext = new Cyrotor.Unity.Framework.PrerequisiteContext(empire.SimulationObject);
        prerequisiteContext.InterpreterContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, empire.SimulationObject);
        if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, this.TradableCategory.Definition, this.TradableCategory.Definition, failureInfos))
        {
            return false;
        }
        return true;
    }

    public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
    {
        // The count in brackets includes only tradables whose current Quantity is above 0.
        // GuiTradables stays null until RefreshGuiTradables has run.
        return string.Format("{0} {1} ({2})", Gui.GetSymbolString(this.TradableSectionGuiElement), this.Title, GuiTradables.Count((IGuiTradable match) => match.Quantity > 0));
    }

    public void RefreshGuiTradables()
    {
        // The existing list is reused and cleared, so callers holding it see the new contents.
        if (GuiTradables == null)
        {
            GuiTradables = new List<IGuiTradable>();
        }
        else
        {
            GuiTradables.Clear();
        }
        RefreshGuiSalableResources();
    }

    private void RefreshGuiSalableResources()
    {
        // A section with an empty ResourceType is left with no tradables.
        if (string.IsNullOrEmpty(this.TradableSectionGuiElement.ResourceType))
        {
            return;
        }
        foreach (GuiResource guiResource in Gui.GuiWrapperProviderService.GuiResources)
        {
            // Resources that do not exist for the player are skipped; unknown luxuries must also
            // be unlocked to appear.
            if (!guiResource.Exists(Gui.PlayerEmpire, true))
            {
                continue;
            }
            // Matching compares the ResourceType enum name with the section's ResourceType string.
            if (guiResource.ResourceType.ToString() == this.TradableSectionGuiElement.ResourceType)
            {
                GuiTradables.Add(new GuiSalableResource(guiResource));
            }
        }
    }
}
