/*
 * Runs the inherited shader evolution forwards or in reverse to follow the view service's
 * scan-view mode. Start polls once per frame until IViewService exists, subscribes to
 * ScanViewSwitched and applies the current mode. OnDestroy removes the subscription if one was
 * made.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Math;
using Cyrotor.Unity.View;
using UnityEngine;

public class MainMenuGlobalShaderEvolver : BaseShaderEvolverComponent
{
	public override IEnumerator Start()
	{
		IViewService viewService = Services.GetService<IViewService>();
		while (viewService == null)
		{
			yield return null;
			viewService = Services.GetService<IViewService>();
		}
		// The flag prevents a second subscription if Start runs again, and tells OnDestroy whether
		// there is anything to remove.
		if (!this.scanViewSwitchedEventRegistered)
		{
			this.scanViewSwitchedEventRegistered = true;
			viewService.ScanViewSwitched += this.ViewService_ScanViewSwitched;
		}
		// The argument is true exactly when InScanViewMode equals inScanViewMeans0To1. For
		// example, with the flag false and scan view active, it passes false.
		this.StartOrReverse((!viewService.InScanViewMode) ? (!this.inScanViewMeans0To1) : this.inScanViewMeans0To1);
		yield break;
	}

	public void OnDestroy()
	{
		if (this.scanViewSwitchedEventRegistered)
		{
			this.scanViewSwitchedEventRegistered = false;
			IViewService viewService = Services.GetService<IViewService>();
			if (viewService != null)
			{
				viewService.ScanViewSwitched -= this.ViewService_ScanViewSwitched;
			}
		}
	}

	private void ViewService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
	{
		this.StartOrReverse((!e.InScanViewMode) ? (!this.inScanViewMeans0To1) : this.inScanViewMeans0To1);
	}

	private bool scanViewSwitchedEventRegistered;

	[SerializeField]
	private bool inScanViewMeans0To1 = true;
}
