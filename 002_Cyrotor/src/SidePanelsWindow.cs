/*
 * Hosts side panels as children of SidePanelsTable and keeps their on-screen order in step with
 * the order in which they were shown. AddSidePanel instantiates and registers a panel hidden, and
 * the show and hide methods call InternalShow or InternalHide, update visibleSidePanels and mark
 * the window Dirty. Load installs a comparer that ranks table children by their index in
 * visibleSidePanels, and Refresh sorts and arranges the table with it whenever at least one panel
 * is visible.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class SidePanelsWindow : GuiWindow
{
    public AgeTransform SidePanelsTable;

    /// <summary>
    /// sidePanels tracks every added panel; visibleSidePanels is both the visible set and the
    /// ordering key, in the order panels were shown.
    /// </summary>
    private List<SidePanel> sidePanels = new List<SidePanel>();
    private List<SidePanel> visibleSidePanels = new List<SidePanel>();

    /// <summary>
    /// On success the panel is loaded, hidden and linked back to this window but not shown. If
    /// instantiation fails or the child lacks a T component, an error is logged and null is
    /// returned, while a child without T stays in the table.
    /// </summary>
    public T AddSidePanel<T>(Transform sidePanelPrefab) where T : SidePanel
    {
        AgeTransform sidePanel = this.SidePanelsTable.InstantiateChild(sidePanelPrefab, sidePanelPrefab.name);
        if (sidePanel != null)
        {
            T component = sidePanel.GetComponent<T>();
            if (component != null)
            {
                sidePanels.Add(component);
                component.Load();
                component.InternalHide();
                component.ContainerPanel = this;

                return component;
            }
        }

        Gui.LogError("Failed to instantiate {0} prefab {1}", typeof(T).Name, sidePanelPrefab.name);
        return default(T);
    }

    public void RemoveSidePanel(SidePanel sidePanel)
    {
        int index = sidePanels.IndexOf(sidePanel);
        if (index >= 0)
        {
            sidePanel.InternalHide();
            sidePanels.RemoveAt(index);
        }

        Dirty = true;
    }

    public void ShowSidePanel(SidePanel sidePanelToShow)
    {
        if (!visibleSidePanels.Contains(sidePanelToShow))
        {
            sidePanelToShow.InternalShow();
            visibleSidePanels.Add(sidePanelToShow);
        }

        Dirty = true;
    }

    public void ShowSidePanels(SidePanel[] sidePanelsToShow)
    {
        for (int i = 0; i < sidePanelsToShow.Length; i++)
        {
            // Unlike ShowSidePanel, panels whose CanBeShown returns false are skipped; panels are
            // appended in array order, so showing [A, B] then C yields the order A, B, C.
            if (!visibleSidePanels.Contains(sidePanelsToShow[i]) && sidePanelsToShow[i].CanBeShown())
            {
                sidePanelsToShow[i].InternalShow();
                visibleSidePanels.Add(sidePanelsToShow[i]);
            }
        }

        Dirty = true;
    }

    public void ShowTransition()
    {
        this.SidePanelsTable.Alpha = 0f;
        this.SidePanelsTable.StartAllModifiers(true, false);
    }

    public void HideSidePanel(SidePanel sidePanelToHide)
    {
        if (visibleSidePanels.Contains(sidePanelToHide))
        {
            sidePanelToHide.InternalHide();
            visibleSidePanels.Remove(sidePanelToHide);
        }

        Dirty = true;
    }

    public void HideSidePanels(SidePanel[] sidePanelsToHide)
    {
        for (int i = 0; i < sidePanelsToHide.Length; i++)
        {
            if (visibleSidePanels.Contains(sidePanelsToHide[i]))
            {
                sidePanelsToHide[i].InternalHide();
                visibleSidePanels.Remove(sidePanelsToHide[i]);
            }
        }

        Dirty = true;
    }

    public void RefreshVisibleSidePanelsNow()
    {
        for (int i = 0; i < visibleSidePanels.Count; i++)
        {
            visibleSidePanels[i].RefreshNow();
        }

        Dirty = true;
    }

    public SidePanel GetBottomMostSidePanel()
    {
        SidePanel[] children = this.SidePanelsTable.GetChildren<SidePanel>(true).ToArray();
        return children.LastOrDefault();
    }

    protected override System.Collections.IEnumerator Load()
    {
        yield return base.Load();
        SidePanelsTable.ChildrenComparer = new SidePanelComparer(this.visibleSidePanels);  // make sure the SidePanel sorting policy is applied before children are added
    }

    protected override void Unload()
    {
        base.Unload();
    }

    protected override void Refresh()
    {
        base.Refresh();

        if (this.visibleSidePanels.Count > 0)
        {
            SidePanelsTable.Sort();
            SidePanelsTable.ArrangeChildren(false);
        }
    }

    /// <summary>
    /// Compare AgeTransform elements containing SidePanel components based on their original order of addition to the reference list
    /// </summary>
    class SidePanelComparer : IComparer<AgeTransform>
    {       
        /// <summary>
        /// The comparer shares the window's own list rather than a copy, so later shows and hides
        /// change the ordering without replacing the comparer.
        /// </summary>
        private List<SidePanel> referenceList;
        
        public SidePanelComparer(List<SidePanel> referenceList)
        {
            this.referenceList = referenceList;
        }

        /// <summary>
        /// A panel absent from the list gets index -1 and sorts before every visible one; with
        /// visible [B, A], B has 0 and A has 1, so B comes first.
        /// </summary>
        public int Compare(AgeTransform left, AgeTransform right)
        {
            SidePanel leftPanel = left.GetComponent<SidePanel>();
            Gui.AssertNotNull(leftPanel);
            SidePanel rightPanel = right.GetComponent<SidePanel>();
            Gui.AssertNotNull(rightPanel);
            return (this.referenceList.IndexOf(leftPanel)).CompareTo(this.referenceList.IndexOf(rightPanel));
        }
    }
}
