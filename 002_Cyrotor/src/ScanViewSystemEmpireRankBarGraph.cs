/*
 * Ranks one colonized star system against the player empire's other systems on several properties
 * and draws one bar per property. Load creates one RankHelper and one bar child per ranking
 * property, binding each bar to its caption. Bind counts, per property, the other player systems
 * with a strictly higher value, refreshes each bar with that rank out of the other-system count,
 * and sets up the ordinate axis. Unbind resets helpers and bars, and Unload destroys them. Bind
 * and Unbind use arrays created by Load, so Load must come first.
 */
using Cyrotor;
using UnityEngine;

public class ScanViewSystemEmpireRankBarGraph : GuiBehaviour
{
    public ScanViewCaptionGroupGuiElement BarGraphCaptionGroup { get; private set; }

    public void Load(ScanViewCaptionGroupGuiElement captionGroup, StarSystemOverviewScanViewGuiElement.EmpireRankingProperty[] rankingProperties)
    {
        this.BarGraphCaptionGroup = captionGroup;
        int propertyCount = rankingProperties.Length;
        // rankHelpers and barItems share the index order of rankingProperties, so helper k always
        // feeds bar k.
        this.rankHelpers = new ScanViewSystemEmpireRankBarGraph.RankHelper[propertyCount];
        for (int i = 0; i < propertyCount; i++)
        {
            this.rankHelpers[i] = new ScanViewSystemEmpireRankBarGraph.RankHelper(rankingProperties[i].Name, rankingProperties[i].PropertyName);
        }
        this.barItems = new ScanViewSystemEmpireRankBar[propertyCount];
        this.BarGraphTable.ReserveChildren(propertyCount, this.BarPrefab, "SystemOverviewScanView_BarItem");
        // RefreshChildrenArray calls BindBar once per helper with its index, and that is what
        // fills barItems.
        this.BarGraphTable.RefreshChildrenArray<ScanViewSystemEmpireRankBarGraph.RankHelper>(this.rankHelpers, new AgeTransform.RefreshTableItem<ScanViewSystemEmpireRankBarGraph.RankHelper>(this.BindBar));
    }

    public void Unload()
    {
        this.BarGraphTable.DestroyAllChildren();
        this.OrdinateAxis.Reset();
        this.barItems = null;
        this.rankHelpers = null;
    }

    public void Bind(IColonizedStarSystemRepositoryService colonizedStarSystemRepository, ColonizedStarSystem colonizedStarSystem)
    {
        for (int i = 0; i < this.rankHelpers.Length; i++)
        {
            this.rankHelpers[i].Value = colonizedStarSystem.GetPropertyValue(this.rankHelpers[i].Property);
            // Rank counts the systems that beat this one, so it starts at 0, which means no other
            // system is higher.
            this.rankHelpers[i].Rank = 0;
        }
        int otherSystemCount = 0;
        foreach (ColonizedStarSystem otherSystem in colonizedStarSystemRepository.GetValues())
        {
            // Only the player empire's systems count, and the bound system itself is excluded by
            // reference.
            if (otherSystem.Empire == Gui.PlayerEmpire && otherSystem != colonizedStarSystem)
            {
                otherSystemCount++;
                for (int j = 0; j < this.rankHelpers.Length; j++)
                {
                    // Only strictly greater values raise the rank, so ties share a rank. A value
                    // of 5 against others of 7, 5 and 3 gives rank 1 out of 3.
                    if (otherSystem.GetPropertyValue(this.rankHelpers[j].Property) > this.rankHelpers[j].Value)
                    {
                        this.rankHelpers[j].Rank++;
                    }
                }
            }
        }
        for (int k = 0; k < this.barItems.Length; k++)
        {
            this.barItems[k].Refresh(this.rankHelpers[k].Rank, otherSystemCount);
        }
        // The axis spans 0 to the other-system count, and the graph is visible only when Setup
        // returns true.
        base.AgeTransform.Visible = this.OrdinateAxis.Setup(0f, otherSystemCount);
    }

    public void Unbind()
    {
        base.AgeTransform.Visible = false;
        for (int i = 0; i < this.rankHelpers.Length; i++)
        {
            this.rankHelpers[i].Rank = 0;
            // Value goes back to float.MaxValue, the same state the RankHelper constructor gives.
            this.rankHelpers[i].Value = float.MaxValue;
        }
        for (int j = 0; j < this.barItems.Length; j++)
        {
            this.barItems[j].Reset();
        }
    }

    private void BindBar(AgeTransform child, ScanViewSystemEmpireRankBarGraph.RankHelper property, int i)
    {
        ScanViewSystemEmpireRankBar component = child.GetComponent<ScanViewSystemEmpireRankBar>();
        Gui.AssertNotNull(component);
        ScanViewCaptionItemGuiElement scanViewCaptionItemGuiElement = null;
        for (int j = 0; j < this.BarGraphCaptionGroup.ScanViewCaptionItemGuiElements.Length; j++)
        {
            ScanViewCaptionItemGuiElement captionItem = this.BarGraphCaptionGroup.ScanViewCaptionItemGuiElements[j];
            if (property.Name == captionItem.Name)
            {
                scanViewCaptionItemGuiElement = captionItem;
                break;
            }
        }
        // A property with no caption of the same name is hidden and logged. Its bar is still
        // stored, so Bind still refreshes it.
        child.Visible = (scanViewCaptionItemGuiElement != null);
        if (child.Visible)
        {
            component.Bind(scanViewCaptionItemGuiElement);
        }
        else
        {
            Gui.LogWarning("[ScanView_SystemOverview] {0} is not described in the ScanViewCaptionGroupGuiElement {1}", new object[]
            {
                property.Name,
                this.BarGraphCaptionGroup.Name
            });
        }
        this.barItems[i] = component;
    }

    public AgeTransform BarGraphTable;

    public Transform BarPrefab;

    public GuiGraphAxis OrdinateAxis;

    public AgePrimitiveImage BarOrdinateLegendIcon;

    private ScanViewSystemEmpireRankBarGraph.RankHelper[] rankHelpers;

    private ScanViewSystemEmpireRankBar[] barItems;

    /// <summary>
    /// RankHelper is a struct, so rankHelpers[i].Value and .Rank are assigned in place in the
    /// array. Copying an element to a local first would leave the array unchanged.
    /// </summary>
    private struct RankHelper
    {
        public RankHelper(StaticString name, StaticString property)
        {
            this.Name = name;
            this.Property = property;
            this.Value = float.MaxValue;
            this.Rank = 0;
        }

        public StaticString Name;

        public StaticString Property;

        public float Value;

        public int Rank;
    }
}
