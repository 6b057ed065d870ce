/*
 * Each frame, keeps the visibility of the battle scan-view renderer in step with the ShowScanView
 * inspector flag, and does nothing while no renderer is available. The renderer is fetched lazily
 * from the graphics services under the RendererContextIndex field and cached once it is found.
 */
using System;

using UnityEngine;

public class ScanViewBattleTester : MonoBehaviour
{
	public RendererContextIndex RendererContextIndex = RendererContextIndex.Battle;

	public bool ShowScanView = false;

	private ScanViewBattleRenderer scanViewRenderer;

    public ScanViewBattleRenderer ScanViewRenderer
    {
        get
        {
            // The lookup is retried on every access while it returns null, so the tester starts
            // working as soon as the service appears.
            if (this.scanViewRenderer == null)
            {
                this.scanViewRenderer = Cyrotor.Unity.Graphics.Services.GetService<ScanViewBattleRenderer>((Int32)RendererContextIndex);
            }

            return this.scanViewRenderer;
        }
    }

    protected virtual void Update()
    {
        if (this.ScanViewRenderer == null)
        {
            return;
        }

		// Show is called only on a mismatch, so a steady flag causes no call each frame.
		if (this.ShowScanView != this.ScanViewRenderer.IsVisible)
		{
			this.ScanViewRenderer.Show(this.ShowScanView);
		}
    }
}
