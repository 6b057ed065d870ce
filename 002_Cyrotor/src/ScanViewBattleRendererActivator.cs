/*
 * Shows or hides the scan view battle renderer whenever the view service reports a switch into or
 * out of scan view. Start polls once per frame until the service exists, then subscribes.
 * OnDestroy unsubscribes if the service is still available.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using UnityEngine;

public class ScanViewBattleRendererActivator : MonoBehaviour
{
	public IEnumerator Start()
	{
		IViewService viewService = Services.GetService<IViewService>();
		while (viewService == null)
		{
			yield return null;
			viewService = Services.GetService<IViewService>();
		}
		// The flag prevents a second subscription and tells OnDestroy whether there is a
		// subscription to remove.
		if (!this.scanViewSwitchedEventRegistered)
		{
			this.scanViewSwitchedEventRegistered = true;
			viewService.ScanViewSwitched += this.ViewService_ScanViewSwitched;
		}
		yield return null;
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
		ScanViewBattleRenderer scanViewBattleRenderer = Cyrotor.Unity.Graphics.Services.GetService<ScanViewBattleRenderer>(1);
		if (scanViewBattleRenderer != null)
		{
			scanViewBattleRenderer.Show(e.InScanViewMode);
		}
	}

	private bool scanViewSwitchedEventRegistered;
}
