/*
 * Shows the player empire's time bubbles as a table of item slots. Bind stores the empire, and the
 * property setters then fetch its DepartmentOfTheInterior and subscribe to that agency's
 * stock-or-collection change event. Both that event and showing the panel only mark it Dirty, and
 * Refresh rebuilds the list. Refresh lists placed bubbles first, then one entry per stocked unit
 * of each definition, then null padding up to the maximum count. Each entry is bound to a
 * TimeBubbleItem, as a real bubble or as an empty slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using UnityEngine;

public class TimeBubbleStockPanel : GuiPanel
{
    public AgeTransform TimeBubbleTable;
    public Transform TimeBubbleItemPrefab;

    private Empire playerEmpire;

    private DepartmentOfTheInterior departmentOfTheInterior;

    #region accessor

    public Empire PlayerEmpire
    {
        get { return this.playerEmpire; }
        // Clearing the department before the field changes detaches the handler from the old
        // empire's agency. A non-null new empire then subscribes its own agency, and a null one
        // leaves the department null.
        private set
        {
            if (this.playerEmpire != null)
            {
                this.DepartmentOfTheInterior = null;
            }
            this.playerEmpire = value;
            if (this.playerEmpire != null)
            {
                this.DepartmentOfTheInterior = this.playerEmpire.GetAgency<DepartmentOfTheInterior>();
            }
        }
    }

    private DepartmentOfTheInterior DepartmentOfTheInterior
    {
        get { return this.departmentOfTheInterior; }
        // Removing the handler from the old department before adding it to the new one keeps the
        // handler attached only to the current department, even when the same instance is assigned
        // again.
        set
        {
            if (this.departmentOfTheInterior != null)
            {
                this.departmentOfTheInterior.OnTimeBubbleStockOrCollectionChanged -= this.DepartmentOfTheInterior_OnTimeBubbleStockChanged;
            }
            this.departmentOfTheInterior = value;
            if (this.departmentOfTheInterior != null)
            {
                this.departmentOfTheInterior.OnTimeBubbleStockOrCollectionChanged += this.DepartmentOfTheInterior_OnTimeBubbleStockChanged;
            }
        }
    }

    #endregion

    #region public functions

    /// <summary>
    /// A null empire goes through Unbind instead of being stored directly, so the table items are
    /// also released.
    /// </summary>
    public void Bind(Empire playerEmpire)
    {
        if (playerEmpire != null)
        {
            this.PlayerEmpire = playerEmpire;
        }
        else
        {
            this.Unbind();
        }
    }

    public void Unbind()
    {
        // Every child is expected to carry a TimeBubbleItem, as created from TimeBubbleItemPrefab
        // by ReserveChildren in Refresh.
        for (int index = 0; index < this.TimeBubbleTable.Children.Count; index++)
        {
            this.TimeBubbleTable.Children[index].GetComponent<TimeBubbleItem>().Unbind();
        }

        this.DepartmentOfTheInterior = null;
        this.PlayerEmpire = null;
    }

    #endregion

    #region GUI panel functions

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Only marks the panel Dirty, so the table is rebuilt in Refresh rather than here.
        this.Dirty = true;
    }

    protected override void Refresh()
    {
        base.Refresh();
        // Reads the department with no null check, so Bind with a non-null empire must come before
        // the panel is shown.
        int maximumTimeBubblesCount = this.DepartmentOfTheInterior.MaximumTimeBubblesCount;
        List<GuiTimeBubble> availableTimeBubbles = new List<GuiTimeBubble>(maximumTimeBubblesCount);
        for (int timeBubbleIndex = 0; timeBubbleIndex < this.DepartmentOfTheInterior.TimeBubbles.Count; timeBubbleIndex++)
        {
            availableTimeBubbles.Add(new GuiTimeBubble(this.DepartmentOfTheInterior.TimeBubbles[timeBubbleIndex]));
        }

        foreach (KeyValuePair<TimeBubbleDefinition, int> timeBubbelsInStock in this.DepartmentOfTheInterior.TimeBubblesStock)
        {
            for (int index = 0; index < timeBubbelsInStock.Value; index++)
            {
                availableTimeBubbles.Add(new GuiTimeBubble(timeBubbelsInStock.Key));
            }
        }

        // Example: maximum 5, one placed bubble and stock {A: 2} give [placed, A, A, null, null].
        // A list that already reaches or passes the maximum gets no padding and is not trimmed.
        while (availableTimeBubbles.Count < maximumTimeBubblesCount)
        {
            availableTimeBubbles.Add(null);
        }

        // One child per list entry is requested, made from TimeBubbleItemPrefab.
        this.TimeBubbleTable.ReserveChildren(availableTimeBubbles.Count, this.TimeBubbleItemPrefab, "TimeBubbleItem");
        this.TimeBubbleTable.RefreshChildrenIList(availableTimeBubbles, RefreshTableItem);
    }

    #endregion

    #region private event handler

    private void RefreshTableItem(AgeTransform tableItem, GuiTimeBubble guiTimeBubble, int index)
    {
        TimeBubbleItem timeBubbleItem = tableItem.GetComponent<TimeBubbleItem>();
        if (guiTimeBubble != null)
        {
            timeBubbleItem.Bind(guiTimeBubble, this.gameObject);
        }
        else
        {
            // Null padding entries become empty slots.
            timeBubbleItem.BindAsEmpty(false, this.gameObject);
        }
    }

    private void DepartmentOfTheInterior_OnTimeBubbleStockChanged()
    {
        this.Dirty = true;
    }

    #endregion

    #region debug

    /// <summary>
    /// God-mode debug action: raises the empire's maximum to 99, then posts one order per database
    /// definition that adds a single unit of it to the stock.
    /// </summary>
    private void OnGodClickPlaceBubbleCb(object sender = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            Gui.PlayerEmpire.SetPropertyBaseValue(SimulationProperties.Empire.MaximumTimeBubblesCount, 99);

            IDatabase<TimeBubbleDefinition> timeBubbleDefinitions = Databases.GetDatabase<TimeBubbleDefinition>(false);
            foreach (TimeBubbleDefinition bubble in timeBubbleDefinitions.GetValues())
            {
                var order = new OrderAddTimeBubbleStock(Gui.PlayerEmpire.Index, bubble.Name,1);
                Gui.GetActivePlayerController().PostOrder(order);
            }
        }
    }

    #endregion
}
