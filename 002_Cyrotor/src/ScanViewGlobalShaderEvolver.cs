/*
 * Drives a shader evolver forward or back as the view switches into or out of scan view. Start
 * waits for the view service and subscribes once. If AutoStart is set and the evolver has not
 * started, it starts it toward the current mode after AutoStartEvolveDelay, then runs the base
 * Start.
 */
using Cyrotor.Unity.Framework;
using System.Collections;

public class ScanViewGlobalShaderEvolver : BaseShaderEvolverComponent
{
	public override IEnumerator Start()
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
		if (this.AutoStart && !this.Started)
		{
			this.StartOrReverse(viewService.InScanViewMode, this.AutoStartEvolveDelay);
		}
		yield return base.Start();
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
		// Each switch event calls StartOrReverse with the new mode and no delay.
		this.StartOrReverse(e.InScanViewMode);
	}

	private bool scanViewSwitchedEventRegistered;
}
