/*
 * Scrolls marketplace event feedback across a banner like a ticker. Each QueueNext call reads
 * element/effect pairs from the trading service and shows the next pair in turn. It starts the
 * item at the right edge, animates it leftward at TravelatorSpeed, and schedules itself again
 * through Invoke so the next item follows at a spacing. Items are pooled: SpecificUpdate returns
 * the front item once its animation stops, and InitializeItem reuses pooled items before creating
 * new ones. Hiding cancels the pending QueueNext and returns every shown item to the pool.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class MarketplaceEventsBanner : GuiPanel
{
    public AgeTransform TravelatorParent;

    public Transform MarketplaceEventItemPrefab;

    /// <summary>
    /// Speed in banner width units per second; both the animation duration and the delay before the
    /// next item are divided by it.
    /// </summary>
    public readonly float TravelatorSpeed = 80f;

    public readonly float MinimalSpacing = 8f;

    /// <summary>
    /// Items on screen, oldest first.
    /// </summary>
    private Queue<MarketplaceEventItem> displayedItems = new Queue<MarketplaceEventItem>();

    /// <summary>
    /// Hidden, unbound items waiting for reuse.
    /// </summary>
    private Queue<MarketplaceEventItem> disposedItems = new Queue<MarketplaceEventItem>();

    private int lastEventIndex = -1;

    private List<KeyValuePair<StaticString, StaticString>> affectedElements = new List<KeyValuePair<StaticString, StaticString>>();

    private Cyrotor.WeakReference<ITradingManagementService> marketplace;

    /// <summary>
    /// Fetches the service again whenever the weak reference is missing or its target is gone.
    /// </summary>
    private ITradingManagementService Marketplace
    {
        get
        {
            if (this.marketplace == null || !this.marketplace.IsAlive)
            {
                this.marketplace = Services.GetServiceWeakRef<ITradingManagementService>();
                Gui.AssertNotNull(this.marketplace);
                Gui.Assert(this.marketplace.IsAlive);
            }
            return this.marketplace.Target;
        }
    }

    public override void Unload()
    {
        this.displayedItems.Clear();
        this.disposedItems.Clear();
        this.TravelatorParent.DestroyAllChildren();
        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Resetting to -1 makes the ticker start again from the first event each time the banner
        // is shown.
        this.lastEventIndex = -1;
        this.QueueNext();
    }

    /// <summary>
    /// Only the front item is checked, because all items move at the same speed and each starts
    /// later than the one before, so the oldest finishes first. At most one item is returned per
    /// frame.
    /// </summary>
    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();
        if (this.displayedItems.Count > 0)
        {
            MarketplaceEventItem marketplaceEventItem = this.displayedItems.Peek();
            AgeModifierSet ageFirstModifierSet = marketplaceEventItem.AgeTransform.AgeFirstModifierSet;
            AgeModifierItem ageModifierItem = ageFirstModifierSet.ModifierItems[0];
            if (!ageModifierItem.IsRunning)
            {
                this.DequeueDisplayedItems();
            }
        }
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        // Stops the self-scheduling QueueNext chain before the shown items are returned to the
        // pool.
        base.CancelInvoke("QueueNext");
        while (this.displayedItems.Count > 0)
        {
            this.DequeueDisplayedItems();
        }
    }

    private MarketplaceEventItem InitializeItem(StaticString elementName, StaticString effectName)
    {
        MarketplaceEventItem marketplaceEventItem = null;
        if (this.disposedItems.Count > 0)
        {
            marketplaceEventItem = this.disposedItems.Dequeue();
        }
        else
        {
            marketplaceEventItem = this.TravelatorParent.InstantiateChild<MarketplaceEventItem>(this.MarketplaceEventItemPrefab, "Child");
        }
        this.displayedItems.Enqueue(marketplaceEventItem);
        marketplaceEventItem.AgeTransform.Visible = true;
        marketplaceEventItem.Bind(elementName, effectName);
        return marketplaceEventItem;
    }

    private void DequeueDisplayedItems()
    {
        if (this.displayedItems.Count > 0)
        {
            MarketplaceEventItem marketplaceEventItem = this.displayedItems.Dequeue();
            marketplaceEventItem.AgeTransform.Visible = false;
            marketplaceEventItem.Unbind();
            this.disposedItems.Enqueue(marketplaceEventItem);
        }
    }

    private void QueueNext()
    {
        this.affectedElements.Clear();
        this.Marketplace.GetEventsFeedback(this.affectedElements);
        if (this.affectedElements.Count > 0)
        {
            // Wraps round robin over the current feed. For example, last index 2 with 3 events
            // gives 0. Taking the modulo also keeps the index valid if the feed shrank.
            int eventIndex = (this.lastEventIndex + 1) % this.affectedElements.Count;
            MarketplaceEventItem marketplaceEventItem = this.InitializeItem(this.affectedElements[eventIndex].Key, this.affectedElements[eventIndex].Value);
            marketplaceEventItem.AgeTransform.X = this.TravelatorParent.Width;
            float target = -marketplaceEventItem.AgeTransform.Width;
            // The item travels from the right edge until fully past the left edge. Example: a
            // parent 800 wide and an item 200 wide give 1000 units, lasting 12.5 seconds at speed
            // 80.
            float travelDistance = Mathf.Abs(target - marketplaceEventItem.AgeTransform.X);
            AgeModifierSet ageFirstModifierSet = marketplaceEventItem.AgeTransform.AgeFirstModifierSet;
            AgeModifierItem ageModifierItem = ageFirstModifierSet.ModifierItems[0];
            ageModifierItem.Duration = travelDistance / this.TravelatorSpeed;
            ageModifierItem.AnimateTo(target, false);
            float spacing = this.ComputeSpacing(marketplaceEventItem.AgeTransform.Width, this.affectedElements.Count);
            // The next item starts once this one has moved its own width plus the spacing. When
            // the feed is empty, nothing is rescheduled and the ticker stays idle until the banner
            // is shown again.
            float nextItemDelay = (spacing + marketplaceEventItem.AgeTransform.Width) / this.TravelatorSpeed;
            if (nextItemDelay > 0f)
            {
                base.Invoke("QueueNext", nextItemDelay);
            }
            this.lastEventIndex = eventIndex;
        }
    }

    /// <summary>
    /// Spreads the items evenly across the banner, with a floor of MinimalSpacing scaled by the
    /// upscale factor. Example: width 800, three items 200 wide gives (800 - 600) / 2 = 100; five
    /// items give a negative value, so the floor applies. With one item, the spacing is the whole
    /// width, so it comes back as it leaves.
    /// </summary>
    private float ComputeSpacing(float itemWidth, float itemCount)
    {
        if (itemCount > 1f)
        {
            return Mathf.Max((this.TravelatorParent.Width - itemWidth * itemCount) / (itemCount - 1f), this.MinimalSpacing * AgeUtils.CurrentUpscaleFactor());
        }
        return this.TravelatorParent.Width;
    }
}
