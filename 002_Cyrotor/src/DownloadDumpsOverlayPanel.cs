/*
 * Shows a localized line with the counts of dumps downloaded and dumps to download.
 */
using Cyrotor.Unity.Gui;

public class DownloadDumpsOverlayPanel : GuiPanel
{
	public AgePrimitiveLabel Label;

	public void SetProperties(int downloadedDumps, int dumpsToDownload)
	{
		this.Label.Text = Gui.Localize("%DownloadDumpOverlayFormat", downloadedDumps, dumpsToDownload);
	}
}
