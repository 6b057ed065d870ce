/*
 * Scrolls marketplace advertisements across the banner from right to left, cycling through the
 * trading service's active ads in index order. Each ad item slides with the first modifier of its
 * transform's first modifier set. The next ad is launched by a coroutine after a delay derived
 * from the item's width plus the spacing. Items live in a first-in, first-out displayed queue, and
 * SpecificUpdate moves the front item into the disposed pool once its slide stops; InitializeItem
 * reuses items from that pool. Showing the banner subscribes to advertisement changes and starts
 * the cycle, and hiding it stops the coroutine, recycles every item and unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class MarketplaceAdBanner : GuiPanel
{
	/// <summary>
	/// Speed in units per second, used both for the slide duration and for the delay before the
	/// next ad.
	/// </summary>
	public readonly float TravelatorSpeed = 80f;

	public readonly float MinimalSpacing = 8f;

	public AgeTransform TravelatorParent;

	public Transform AdItemPrefab;

	private Queue<AdItem> displayedItems = new Queue<AdItem>();

	private Queue<AdItem> disposedItems = new Queue<AdItem>();

	private UnityEngine.Coroutine nextAdCoroutine;

	private int lastAdIndex = -1;

	private Cyrotor.WeakReference<ITradingManagementService> tradingManagementService;

	/// <summary>
	/// Fetches the weak reference again when it is unset or its target is gone, then asserts that
	/// the new one is usable.
	/// </summary>
	private ITradingManagementService TradingManager
	{
		get
		{
			if (this.tradingManagementService == null || !this.tradingManagementService.IsAlive)
			{
				this.tradingManagementService = Services.GetServiceWeakRef<ITradingManagementService>();
				Gui.AssertNotNull(this.tradingManagementService);
				Gui.Assert(this.tradingManagementService.IsAlive);
			}
			return this.tradingManagementService.Target;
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
		this.TradingManager.ActiveAdvertisementsChanged += this.OnAdvertisementChangedCb;
		// Reset so that each showing starts the cycle at advertisement 0.
		this.lastAdIndex = -1;
		this.QueueNextAd();
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		// Only the front item is checked because it started first. With equal speeds and spacing
		// of at least the minimum, it always reaches the exit before the items behind it.
		if (this.displayedItems.Count > 0)
		{
			AdItem adItem = this.displayedItems.Peek();
			AgeModifierSet ageFirstModifierSet = adItem.AgeTransform.AgeFirstModifierSet;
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
		if (this.nextAdCoroutine != null)
		{
			base.StopCoroutine(this.nextAdCoroutine);
			this.nextAdCoroutine = null;
		}
		while (this.displayedItems.Count > 0)
		{
			this.DequeueDisplayedItems();
		}
		this.TradingManager.ActiveAdvertisementsChanged -= this.OnAdvertisementChangedCb;
	}

	/// <summary>
	/// Reuses a pooled item when one is available and instantiates a prefab child otherwise. The
	/// item is shown and bound before it is returned.
	/// </summary>
	private AdItem InitializeItem(MarketplaceAdvertisement advertisement)
	{
		AdItem adItem = null;
		if (this.disposedItems.Count > 0)
		{
			adItem = this.disposedItems.Dequeue();
		}
		else
		{
			adItem = this.TravelatorParent.InstantiateChild<AdItem>(this.AdItemPrefab, "Child");
		}
		this.displayedItems.Enqueue(adItem);
		adItem.AgeTransform.Visible = true;
		adItem.Bind(advertisement, false);
		return adItem;
	}

	private void DequeueDisplayedItems()
	{
		if (this.displayedItems.Count > 0)
		{
			AdItem adItem = this.displayedItems.Dequeue();
			adItem.AgeTransform.Visible = false;
			adItem.Unbind();
			this.disposedItems.Enqueue(adItem);
		}
	}

	private void QueueNextAd()
	{
		// Cleared first so that OnAdvertisementChangedCb can tell no launch is pending. With zero
		// ads it stays null, so a later change restarts the cycle.
		this.nextAdCoroutine = null;
		int activeAdvertisementsCount = this.TradingManager.ActiveAdvertisementsCount;
		if (activeAdvertisementsCount > 0)
		{
			// Wraps the index around the active count. For example, a lastAdIndex of 2 with 3 ads
			// gives 0, and the initial -1 gives 0.
			int adIndex = (this.lastAdIndex + 1) % activeAdvertisementsCount;
			AdItem adItem = this.InitializeItem(this.TradingManager.GetAdvertisement(adIndex));
			adItem.AgeTransform.X = this.TravelatorParent.Width;
			float exitX = -adItem.AgeTransform.Width;
			// The travel distance is the parent width plus the item width. For example, 400 + 100
			// = 500 at a speed of 80 gives a duration of 6.25 seconds.
			float timer = Mathf.Abs(exitX - adItem.AgeTransform.X);
			AgeModifierSet ageFirstModifierSet = adItem.AgeTransform.AgeFirstModifierSet;
			AgeModifierItem ageModifierItem = ageFirstModifierSet.ModifierItems[0];
			ageModifierItem.Duration = timer / this.TravelatorSpeed;
			ageModifierItem.AnimateTo(exitX, false);
			float spacing = this.ComputeSpacing(adItem.AgeTransform.Width, activeAdvertisementsCount);
			// For example, a spacing of 8 and a width of 100 give 108 / 80 = 1.35 seconds before
			// the next ad starts.
			float delayBeforeNext = (spacing + adItem.AgeTransform.Width) / this.TravelatorSpeed;
			if (delayBeforeNext > 0f)
			{
				this.nextAdCoroutine = base.StartCoroutine(this.LaunchNextAdCoroutine(delayBeforeNext));
			}
			this.lastAdIndex = adIndex;
		}
	}

	/// <summary>
	/// Spreads the items evenly across the parent width, with a floor of MinimalSpacing scaled by
	/// the upscale factor. With width 400, items of 100 and 3 ads the spacing is (400 - 300) / 2 =
	/// 50; with 5 ads the result is -25, so the floor applies. A single ad is spaced a full parent
	/// width apart from its next repeat.
	/// </summary>
	private float ComputeSpacing(float itemWidth, float itemCount)
	{
		if (itemCount > 1f)
		{
			return Mathf.Max((this.TravelatorParent.Width - itemWidth * itemCount) / (itemCount - 1f), this.MinimalSpacing * AgeUtils.CurrentUpscaleFactor());
		}
		return this.TravelatorParent.Width;
	}

	private IEnumerator LaunchNextAdCoroutine(float timer)
	{
		yield return new WaitForSeconds(timer);
		this.QueueNextAd();
		yield break;
	}

	/// <summary>
	/// Restarts the cycle only when no launch is pending; the advertisement and the added flag are
	/// not used.
	/// </summary>
	private void OnAdvertisementChangedCb(MarketplaceAdvertisement ad, bool added)
	{
		if (this.nextAdCoroutine == null)
		{
			this.QueueNextAd();
		}
	}

	private void OnAdButtonCb(GameObject sender = null)
	{
		AdCreationModalWindow window = Gui.GuiService.GetWindow<AdCreationModalWindow>(true);
		if (window != null)
		{
			Gui.GuiService.ShowWindow(window, false);
		}
		else
		{
			Gui.LogError("Could not find AdCreationModalWindow");
		}
	}
}
