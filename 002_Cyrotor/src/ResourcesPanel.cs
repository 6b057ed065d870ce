/*
 * Shows a filtered table of resource entries for one location and one treasury. Bind builds the
 * candidate list from the global GUI resource list, keeping entries whose type is in ResourceTypes
 * or whose name is in the set that Awake builds from AdditionalResources, and it subscribes to
 * location, treasury and cursor events. Most of those events only set Dirty, so the next Refresh
 * refilters the candidates, binds one reused table child per entry through RefreshResourceItem,
 * refits the panel height and raises Refreshed. Awake has to run before Bind, because Bind reads
 * the additional-name set that Awake fills.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Simulation;
using Cyrotor.Extensions;
using UnityCursor = UnityEngine.Cursor;
using UnityObject = UnityEngine.Object;
using UnityRenderTexture = UnityEngine.RenderTexture;
using UnityTexture = UnityEngine.Texture;

/// <summary>
/// Represents a panel widget that displays and updates the player's current resources.
/// </summary>
public class ResourcesPanel : GuiPanel
{
    /// <summary>
    /// When set, each bound item's tooltip gets this anchor and ItemsTooltipAnchorMode; when null,
    /// item tooltips keep their own anchoring.
    /// </summary>
    public AgeTransform ItemsTooltipAnchor;
    public AgeTooltipAnchorMode ItemsTooltipAnchorMode;
    public Transform ResourceItemPrefab;
    public AgeTransform ResourceItemsTable;
    public List<ResourceDefinition.Type> ResourceTypes;
    /// <summary>
    /// Converted in Awake into a StaticString set; a null or empty list leaves that set null, so
    /// only ResourceTypes select candidates.
    /// </summary>
    public List<string> AdditionalResources;
    public bool ShowAllStock;
    /// <summary>
    /// Lets every candidate pass the filter, dims to 30% alpha the items that would otherwise be
    /// hidden, and lets treasury property changes update shown items in place.
    /// </summary>
    public bool SoftHide;
    /// <summary>
    /// A value counts as nonzero only when it is above float.Epsilon, so negative stock or net
    /// counts as zero here.
    /// </summary>
    public bool ShowIfNonZeroStock = true;
    public bool ShowIfNonZeroNet = true;
    public bool UsePlusForNet = true;
    /// <summary>
    /// -1 means no limit; otherwise filtered entries at index MaxItems or above are still reserved
    /// but made invisible, e.g. MaxItems 3 with 5 entries hides indices 3 and 4.
    /// </summary>
    public int MaxItems = -1;
    public bool ShowSmallValueDecimal = true;

    public event EventHandler Refreshed;

    /// <summary>
    /// Candidates built by Bind for the bound location and treasury; cleared by Unbind.
    /// </summary>
    private List<GuiLocatedResource> guiLocatedResources = new List<GuiLocatedResource>();
    private List<GuiLocatedResource> filteredGuiLocatedResources = new List<GuiLocatedResource>();
    private HashSet<StaticString> privateAdditionalResources;
    /// <summary>
    /// Maps names to the items bound in the last Refresh so a single property change can update one
    /// item; names must be unique, since Dictionary.Add throws on a repeated key.
    /// </summary>
    private Dictionary<StaticString, ResourceItem> resourceItemsByName = new Dictionary<StaticString, ResourceItem>();
    
    private SimulationObjectWrapper privateLocation;
    private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;

    /// <summary>
    /// True from a Bind that changed the binding until the end of the next Refresh; passed to each
    /// ResourceItem.Bind.
    /// </summary>
    private bool firstRefresh;

#region Property

    /// <summary>
    /// Gets or sets the SimulationObjectWrapper
    /// </summary>
    private SimulationObjectWrapper Location
    {
        get { return this.privateLocation; }
        set
        {
            // The old wrapper is unsubscribed first so it no longer marks this panel dirty;
            // setting the same value just unsubscribes and resubscribes, leaving one handler.
            if (this.privateLocation != null)
            {
                this.privateLocation.Refreshed -= this.Location_Refreshed;
            }

            this.privateLocation = value;

            if (this.privateLocation != null)
            {
                this.privateLocation.Refreshed += this.Location_Refreshed;
            }
        }
    }

    /// <summary>
    /// Gets or sets the DepartmentOfTheTreasury
    /// </summary>
    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get { return this.privateDepartmentOfTheTreasury; }
        set
        {
            // Skipping an unchanged value keeps the two handlers from being removed and added
            // again.
            if (this.privateDepartmentOfTheTreasury == value)
            {
                return;
            }

            if (this.privateDepartmentOfTheTreasury != null)
            {
                this.privateDepartmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }

            this.privateDepartmentOfTheTreasury = value;

            if (this.privateDepartmentOfTheTreasury != null)
            {
                this.privateDepartmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
        }
    }
#endregion

#region Method
    /// <summary>
    /// Binds the ResourcesPanel to a location and a department.
    /// </summary>
    /// <param name="location"></param>
    /// <param name="departmentOfTheTreasury"></param>
    public void Bind(SimulationObjectWrapper location, DepartmentOfTheTreasury departmentOfTheTreasury)
    {
        // An unchanged binding keeps the current candidates and does not set firstRefresh again.
        if (this.Location == location && this.DepartmentOfTheTreasury == departmentOfTheTreasury)
        {
            return;
        }

        this.Location = location;
        this.DepartmentOfTheTreasury = departmentOfTheTreasury;
        this.firstRefresh = true;

        this.guiLocatedResources.Clear();
        // A null ResourceTypes list means only the additional names can select entries; each kept
        // entry pairs the resource name with this location and treasury.
        for (int i = 0; i < Gui.GuiWrapperProviderService.GuiResources.Count; i++)
        {
            bool isOfType = (ResourceTypes != null && ResourceTypes.Contains(Gui.GuiWrapperProviderService.GuiResources[i].ResourceType));
            bool isAdditional = (this.privateAdditionalResources != null && this.privateAdditionalResources.Contains(Gui.GuiWrapperProviderService.GuiResources[i].Name));

            if (isOfType || isAdditional)
            {
                this.guiLocatedResources.Add(new GuiLocatedResource(Gui.GuiWrapperProviderService.GuiResources[i].Name, location, departmentOfTheTreasury));
            }
        }

        ICursorService cursorService = Services.GetService<ICursorService>();
        Gui.AssertNotNull(cursorService);
        // Removing before adding keeps exactly one subscription when Bind runs again with a new
        // binding.
        cursorService.CursorChanged -= this.CursorService_CursorChanged;
        cursorService.CursorChanged += this.CursorService_CursorChanged;
    }

    /// <summary>
    /// Unbinds the ResourcesPanel from its location and department.
    /// </summary>
    public void Unbind()
    {
        ICursorService cursorService = Services.GetService<ICursorService>();
        if (cursorService != null)
        {
            cursorService.CursorChanged -= this.CursorService_CursorChanged;
        }
        this.guiLocatedResources.Clear();

        // Going through the setters unsubscribes the location and treasury handlers.
        this.Location = null;
        this.DepartmentOfTheTreasury = null;

        AgeTooltip[] tooltipes = this.ResourceItemsTable.GetComponentsInChildren<AgeTooltip>();
        for (int i = 0; i < tooltipes.Length; i++)
        {
            tooltipes[i].ReleaseData();
        }
        // Clearing Dirty drops any refresh still pending from events that fired before unbinding.
        this.Dirty = false;
    }

    /// <summary>
    /// Returns a filtered list of GuiLocatedResources parsed from a parameter.
    /// </summary>
    /// <param name="listLocatedResources"></param>
    /// <returns></returns>
    public List<GuiLocatedResource> GetFilteredResources(List<GuiLocatedResource> listLocatedResources)
    {
        // Each candidate's cache is refreshed here, and RefreshResourceItem then reads these
        // cached values without refreshing them again.
        List<GuiLocatedResource> filteredGuiLocatedResources = new List<GuiLocatedResource>();
        for (int i = 0; i < listLocatedResources.Count; i++)
        {
            listLocatedResources[i].RefreshValuesCache();

            bool stockIsNonZero = (listLocatedResources[i].GetStockValueFromCache() > float.Epsilon);
            bool netIsNonZero = (listLocatedResources[i].GetNetValueFromCache() > float.Epsilon);
            // With SoftHide and ShowAllStock off and both show flags on, stock 0 and net 2.5 keep
            // the entry, while stock 0 and net -1 drop it.
            if (SoftHide || this.ShowAllStock || ((this.ShowIfNonZeroStock && stockIsNonZero) || (this.ShowIfNonZeroNet && netIsNonZero)))
            {
                filteredGuiLocatedResources.Add(listLocatedResources[i]);
            }
        }

        return filteredGuiLocatedResources;
    }

    /// <summary>
    /// Method inherited from MonoBehaviour being invoked right before the Start method.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (AdditionalResources != null && AdditionalResources.Count > 0)
        {
            this.privateAdditionalResources = new HashSet<StaticString>();
            for (int i = 0; i < this.AdditionalResources.Count; i++)
            {
                this.privateAdditionalResources.Add(new StaticString(this.AdditionalResources[i]));
            }
        }

        // At least one resource type or additional name must be configured, otherwise no candidate
        // can ever be shown.
        Gui.Assert((this.ResourceTypes != null && this.ResourceTypes.Count > 0) || (this.privateAdditionalResources != null && this.privateAdditionalResources.Count > 0));
        // The item table must be a separate object from the panel's own transform.
        Gui.Assert(this.ResourceItemsTable.gameObject != base.AgeTransform.gameObject);
    }

    /// <summary>
    /// Refreshes the resource panel context informations.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();

        this.filteredGuiLocatedResources.Clear();
        // The filter returns a new list, which replaces the field.
        this.filteredGuiLocatedResources = this.GetFilteredResources(this.guiLocatedResources);

        this.resourceItemsByName.Clear();

        this.ResourceItemsTable.StrictVisibility = true;
        // Enough children are created from the prefab for every filtered entry, then
        // RefreshResourceItem is called with each child, entry and index.
        this.ResourceItemsTable.ReserveChildren(this.filteredGuiLocatedResources.Count, this.ResourceItemPrefab, "ResourceItem");
        this.ResourceItemsTable.RefreshChildrenIList(this.filteredGuiLocatedResources, this.RefreshResourceItem);
        this.ResourceItemsTable.ArrangeChildren();
        // Height is fitted only after the children are arranged, so it follows their final layout.
        this.AgeTransform.FitToLastVisibleChildVertically();
        if (this.Refreshed != null)
        {
            this.Refreshed(this, new EventArgs());
        }

        this.firstRefresh = false;
    }

    /// <summary>
    /// Refreshes a resource entry from a TableItem and a GuiLocatedResource.
    /// </summary>
    /// <param name="tableItem"></param>
    /// <param name="guiLocatedResource"></param>
    /// <param name="index"></param>
    private void RefreshResourceItem(AgeTransform tableItem, GuiLocatedResource guiLocatedResource, int index)
    {
        if (this.MaxItems > -1 && index >= this.MaxItems)
        {
            tableItem.Visible = false;
            return;
        }

        tableItem.Visible = true;
        ResourceItem item = tableItem.GetComponent<ResourceItem>();
        if (item != null)
        {
            item.Bind(guiLocatedResource, this.firstRefresh, this.UsePlusForNet, this.ShowSmallValueDecimal);

            float stock = guiLocatedResource.GetStockValueFromCache();
            float net = guiLocatedResource.GetNetValueFromCache();
            bool stockIsNonZero = (stock > float.Epsilon);
            bool netIsNonZero = (net > float.Epsilon);
            // This is true only for an entry that got past the filter through SoftHide alone; in
            // god mode such items stay fully visible.
            if (!this.ShowAllStock && ((!this.ShowIfNonZeroStock || !stockIsNonZero) && (!this.ShowIfNonZeroNet || !netIsNonZero)))
            {
                if (!GodGalaxyCursor.IsGuiInGodMode())
                {
                    if (SoftHide)
                    {
                        // Alpha is scaled after Bind, e.g. an alpha of 1 left by Bind becomes 0.3.
                        item.AgeTransform.Alpha *= 0.3f;
                    }
                    else
                    {
                        item.AgeTransform.Alpha = 0f;
                    }
                }
            }

            if (this.ItemsTooltipAnchor != null)
            {
                item.AgeTransform.AgeTooltip.Anchor = this.ItemsTooltipAnchor;
                item.AgeTransform.AgeTooltip.AnchorMode = this.ItemsTooltipAnchorMode;
            }

            // Only items that reach this point are registered, so items beyond MaxItems are not
            // updated in place.
            this.resourceItemsByName.Add(guiLocatedResource.Name, item);
        }
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        // In these modes the shown set does not depend on values, so a shown item is refreshed in
        // place; otherwise, or for an unshown name, a change may add or remove entries and a full
        // refresh is queued.
        if (this.SoftHide || this.ShowAllStock)
        {
            ResourceItem item;
            if (this.resourceItemsByName.TryGetValue(e.ResourcePropertyName, out item))
            {
                item.GuiLocatedResource.RefreshValuesCache();
                item.Refresh();
                return;
            }
        }
        this.Dirty = true;
    }

    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void Location_Refreshed(object sender)
    {
        this.Dirty = true;
    }

#endregion
}
