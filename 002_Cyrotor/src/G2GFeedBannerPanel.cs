/*
 * Runs a news ticker. It gets news items from the feed provider while shown, scrolls each item's
 * label from the right edge of ContentGroup until it is fully off the left, and cycles through the
 * list. Hovering pauses the scroll and, if the label is partly off the left, slides it back to
 * zero. Leaving resumes from the current position at TextSpeed. Clicking opens the current item's
 * link in an external process, but only for an absolute http or https address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class G2GFeedBannerPanel : GuiPanel
{
	/// <summary>
	/// Set while the cursor is over the ticker. It stops SpecificUpdate from starting the next
	/// item. Show, hide and mouse leave clear it.
	/// </summary>
	private bool animationPaused;
	private float lastStartupTime;
	private float movingTime;
	private Cyrotor.WeakReference<IG2GFeedProviderService> privateFeedsProviderService;

	public AgeTransform ContentGroup;

	public AgePrimitiveLabel NewsLabel;

	public AgeTransform Travelator;

	public AgeModifierSet TravelatorModifierSet;

	public float TextSpeed = 120f;

	public AgeControlButton UrlButton;

	/// <summary>
	/// Starts at -1 so the first PresentNextNews shows index 0.
	/// </summary>
	private int currentNewsIndex = -1;

	private List<G2GNews> newsList = new List<G2GNews>();

	private string currentUrl = string.Empty;

	/// <summary>
	/// The URL button is enabled only while a non-empty link is current. Setting null or empty
	/// disables it.
	/// </summary>
	private string CurrentURL
	{
		get
		{
			return this.currentUrl;
		}
		set
		{
			this.currentUrl = value;
			this.UrlButton.Enable = !string.IsNullOrEmpty(value);
		}
	}

	private IG2GFeedProviderService G2GFeedProviderService
	{
		get
		{
			// The weak reference is fetched again whenever it is missing or its target has been
			// collected. The asserts expect the service to exist.
			if (this.privateFeedsProviderService == null || !this.privateFeedsProviderService.IsAlive)
			{
				this.privateFeedsProviderService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IG2GFeedProviderService>();
				Gui.AssertNotNull(this.privateFeedsProviderService);
				Gui.Assert(this.privateFeedsProviderService.IsAlive);
			}
			return this.privateFeedsProviderService.Target;
		}
	}

	/// <summary>
	/// Applies the same start delay to every item of the panel's first modifier set. Nothing
	/// happens when there is none.
	/// </summary>
	public void SetApparitionDelay(float value)
	{
		AgeModifierSet ageModifierSet = base.AgeTransform.AgeFirstModifierSet;
		if (ageModifierSet != null)
		{
			for (int i = 0; i < ageModifierSet.ModifierItems.Length; i++)
			{
				ageModifierSet.ModifierItems[i].StartDelay = value;
			}
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		this.CurrentURL = string.Empty;
		// The listener is registered before the show animation. OnEndHide unregisters it and
		// clears the list.
		this.G2GFeedProviderService.RegisterListener(OnFeedsReceived);
		this.NewsLabel.Text = string.Empty;
		base.OnBeginShow(instant);
		this.animationPaused = false;
	}

	protected override void OnEndShow()
	{
		this.PresentNextNews();
		base.OnEndShow();
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		// A new item starts only after the show has finished, while not hovered, and once the
		// previous scroll animation has stopped.
		if (!base.Showing && !this.animationPaused && !this.TravelatorModifierSet.ModifiersRunning)
		{
			this.PresentNextNews();
		}
	}

	protected override void OnEndHide()
	{
		this.G2GFeedProviderService.UnregisterListener(OnFeedsReceived);
		this.newsList.Clear();
		this.CurrentURL = string.Empty;
		base.OnEndHide();
		this.animationPaused = false;
	}

	private void PresentNextNews()
	{
		if (this.newsList.Count > 0)
		{
			// Wraps around the list. With 3 items, index 2 goes to 0. After OnFeedsReceived resets
			// the index to -1, the next item is 0.
			this.currentNewsIndex = (this.currentNewsIndex + 1) % this.newsList.Count;
			G2GNews g2GNews = this.newsList[this.currentNewsIndex];
			this.CurrentURL = g2GNews.Link;
			this.Travelator.X = this.ContentGroup.Width;
			this.NewsLabel.Text = g2GNews.Text;
			this.Travelator.Width = this.NewsLabel.AgeTransform.Width;
			AgeModifierItem ageModifierItem = this.TravelatorModifierSet.ModifierItems[0];
			// Duration is distance divided by speed. With ContentGroup 800 wide and the label 400
			// wide, the label travels from 800 to -400, which is 1200, taking 10 s at 120.
			float endX = 0f - this.Travelator.Width;
			float travelDistance = Mathf.Abs(endX - this.Travelator.X);
			ageModifierItem.Duration = travelDistance / this.TextSpeed;
			ageModifierItem.AnimateTo(0f - this.NewsLabel.AgeTransform.Width, false);
			this.lastStartupTime = Time.realtimeSinceStartup;
			this.movingTime = 0f;
		}
		else
		{
			this.CurrentURL = string.Empty;
		}
	}

	private void OnFeedsReceived(G2GNews[] news)
	{
		this.newsList.Clear();
		if (news != null)
		{
			this.newsList.AddRange(news);
		}
		// Only the list and index are replaced. The scroll already running finishes, then the new
		// list starts at its first item.
		this.currentNewsIndex = -1;
	}

	private void OnClickCb(GameObject gameObject = null)
	{
		if (!string.IsNullOrEmpty(this.CurrentURL))
		{
			Uri uri;
			// Anything that is not an absolute http or https URI is logged and cleared, which also
			// disables the button.
			if (!Uri.TryCreate(this.CurrentURL, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				Game.LogWarning("[G2GNews] '{0}' is not a valid URL: '{1}'", this.CurrentURL, "expected an absolute http or https address");
				this.CurrentURL = null;
				return;
			}
			try
			{
				Process.Start(uri.AbsoluteUri);
			}
			catch (Exception ex)
			{
				Game.LogWarning("[G2GNews] '{0}' is not a valid URL: '{1}'", this.CurrentURL, ex);
				this.CurrentURL = null;
			}
		}
	}

	private void OnMouseEnterCb(GameObject gameObject = null)
	{
		AgeModifierItem ageModifierItem = this.TravelatorModifierSet.ModifierItems[0];
		ageModifierItem.PauseAnimation();
		this.movingTime = Time.realtimeSinceStartup - this.lastStartupTime;
		// When the label's left edge is past the left border, it is eased back to 0 at eight times
		// TextSpeed, in unscaled units. For example, X = -240 with upscale 1 and speed 120 gives
		// 240 / 960 = 0.25 s.
		if (this.Travelator.X < 0f)
		{
			ageModifierItem.SetValue(0, this.Travelator.X / AgeUtils.CurrentUpscaleFactor());
			ageModifierItem.SetValue(1, 0f);
			ageModifierItem.Duration = -this.Travelator.X / AgeUtils.CurrentUpscaleFactor() / (8f * this.TextSpeed);
			ageModifierItem.StartAnimation();
		}
		this.animationPaused = true;
	}

	private void OnMouseLeaveCb(GameObject gameObject = null)
	{
		// Remaining travel from the current X to -Width. For example, X 0 and width 400 give 400 /
		// 120, about 3.3 s at normal speed.
		float remainingDistance = (this.Travelator.X + this.Travelator.Width) / AgeUtils.CurrentUpscaleFactor();
		AgeModifierItem ageModifierItem = this.TravelatorModifierSet.ModifierItems[0];
		ageModifierItem.SetValue(0, this.Travelator.X / AgeUtils.CurrentUpscaleFactor());
		ageModifierItem.SetValue(1, (0f - this.Travelator.Width) / AgeUtils.CurrentUpscaleFactor());
		ageModifierItem.Duration = remainingDistance / this.TextSpeed;
		ageModifierItem.StartAnimation();
		this.movingTime = 0f;
		this.lastStartupTime = Time.realtimeSinceStartup;
		this.animationPaused = false;
	}
}
