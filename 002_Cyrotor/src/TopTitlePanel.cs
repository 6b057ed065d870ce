/*
 * Shows a title bar that holds either a plain title label or a close button carrying the title. It
 * can also show a scan button whose label names the current view layer. Load fills a table that
 * maps layer descriptor names to localization keys. Setup resolves the layer service once and
 * holds it weakly, sets the scan label from the current layer, and subscribes to layer changes. It
 * then lays out the title, close and scan parts and the tooltip, and sizes and centers the panel.
 * Later layer changes update the scan label, and Unload empties the table.
 */
using Cyrotor;
using Cyrotor.Unity.UI;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Framework;
using UnityEngine.UI;

public class TopTitlePanel : GuiPanel
{

    public AgeTransform TitleGroup;
    public AgePrimitiveLabel TitleLabel;
    public AgePrimitiveLabel CloseButtonLabel;
    public AgeControlButton CloseButton;

    public AgeTransform ScanGroup;
    public AgePrimitiveLabel ScanLabel;
    public AgeControlButton ScanButton;

    /// <summary>
    /// The layer service is held through a weak reference, and the property setter moves the
    /// LayerDescriptorChanged handler whenever the reference is replaced.
    /// </summary>
    private WeakReference<ILayerService> privateLayerService;
    private Dictionary<StaticString, StaticString> scanViewNamesByDescriptorName = new Dictionary<StaticString, StaticString>();

    /// <summary>
    /// Gets or sets the LayerService.
    /// </summary>
    private WeakReference<ILayerService> LayerService
    {
        get
        {
            return this.privateLayerService;
        }

        set
        {
            // The handler is removed only while the old target is still alive; a collected target
            // leaves nothing to detach.
            if (this.privateLayerService != null && this.privateLayerService.Target != null)
                this.privateLayerService.Target.LayerDescriptorChanged -= this.LayerService_LayerDescriptorChanged;

            this.privateLayerService = value;

            if (this.privateLayerService != null && this.privateLayerService.Target != null)
                this.privateLayerService.Target.LayerDescriptorChanged += this.LayerService_LayerDescriptorChanged;
        }
    }

    public void Setup(string title, GameObject closeClient = null, GameObject scanClient = null)
    {
        // Setup Scan Title
        if (this.LayerService == null || this.LayerService.Target == null)
        {
            // The lookup happens only when no live service is held, so repeated Setup calls add no
            // second subscription and do not re-read the current layer.
            this.LayerService = Services.GetServiceWeakRef<ILayerService>();
            if (this.LayerService != null && this.LayerService.Target != null)
            {
                StaticString currentLayer = this.LayerService.Target.LayerDescriptorCurrent;
                // Looks up the current layer in the table filled by Load. The label stays empty for
                // unlisted layers or if Load has not run before Setup.
                StaticString scanViewName;
                this.ScanLabel.Text = (currentLayer != null && this.scanViewNamesByDescriptorName.TryGetValue(currentLayer, out scanViewName)) ? scanViewName.ConvertToString() : string.Empty;
                if (currentLayer == null)
                {
                    // Only a null layer is logged; an unlisted layer just leaves the label empty.
                    Gui.LogWarning("LayerService.LayerDescriptorCurrent is null");
                }
            }
        }

        // Setup Title
        string localizedTitle = Gui.Localize(title);
        // Width starts as the measured text width, and the margins of whichever label ends up
        // visible are added below. Example: text 120 px with margins 10 and 10 gives 140.
        this.TitleGroup.Width = this.TitleLabel.Font.ComputeTextWidth(localizedTitle, this.TitleLabel.UsedSize, this.TitleLabel.ForceCaps, false);
        if (closeClient != null)
        {
            this.CloseButton.Visible = true;
            this.CloseButton.OnActivateObject = closeClient;
            // With a close client, the title moves into the close button, and the plain label is
            // hidden and emptied so only one copy shows.
            this.CloseButtonLabel.Text = localizedTitle;
            this.TitleLabel.Visible = false;
            this.TitleLabel.Text = string.Empty;
            this.TitleGroup.Width += this.CloseButtonLabel.AgeTransform.PixelMarginLeft + this.CloseButtonLabel.AgeTransform.PixelMarginRight;
        }
        else
        {
            this.CloseButton.Visible = false;
            this.CloseButton.OnActivateObject = null;
            this.CloseButtonLabel.Text = string.Empty;
            this.TitleLabel.Visible = true;
            this.TitleLabel.Text = localizedTitle;
            // Without a close client, the plain label carries the title and its own margins are
            // added instead.
            this.TitleGroup.Width += this.TitleLabel.AgeTransform.PixelMarginLeft + this.TitleLabel.AgeTransform.PixelMarginRight;
        }

        // Setup Scan Button
        if (scanClient != null)
        {
            this.ScanGroup.Visible = true;
            this.ScanButton.OnActivateObject = scanClient;
        }
        else
        {
            this.ScanGroup.Visible = false;
            this.ScanButton.OnActivateObject = null;
        }

        // Setup Tooltip
        IInputOptionsService inputOptionsService = Services.GetService<IInputOptionsService>();
        // The tooltip is set even when the scan group is hidden, so it is ready whenever a later
        // Setup shows it.
        this.ScanGroup.AgeTooltip.Content = Gui.LocalizeWithShortcut("%GameOverlayScanDescription", inputOptionsService.InputBindingsToggleScanView);

        // Update Size
        this.AgeTransform.Width = this.TitleGroup.Width;
        // Shifting left by half the width centers the panel on its anchor. Example: width 140
        // gives an offset of -70.
        this.AgeTransform.PixelOffsetLeft = -0.5f * this.TitleGroup.Width;
    }

    public override void Load()
    {
        base.Load();

        // Keys are layer descriptor names and values are localization keys, and several layers
        // share one title key.
        this.scanViewNamesByDescriptorName["PaintingLayer"] = "%DiplomacyScanViewTitle";
        this.scanViewNamesByDescriptorName["GalaxyMapLayer"] = "%DiplomacyScanViewTitle";
        this.scanViewNamesByDescriptorName["InformativeGalaxyLayer"] = "%TradeScanViewTitle";
        this.scanViewNamesByDescriptorName["ConstellationLayer"] = "%TradeScanViewTitle";
        this.scanViewNamesByDescriptorName["SystemsLayer"] = "%EconomyScanViewTitle";
        this.scanViewNamesByDescriptorName["SystemLayer"] = "%StarSystemOverviewScanViewTitle";
        this.scanViewNamesByDescriptorName["SystemOverviewLayer"] = "%StarSystemOverviewScanViewTitle";
        this.scanViewNamesByDescriptorName["SystemManagementLayer"] = "%StarSystemManagementScanViewTitle";
        this.scanViewNamesByDescriptorName["PlanetOverviewLayer"] = "%PlanetScanViewTitle";
    }

    public override void Unload()
    {
        base.Unload();
        // After Unload, a Setup or a layer change finds no entries until Load runs again, so the
        // scan label is not updated.
        this.scanViewNamesByDescriptorName.Clear();
    }


    /// <summary>
    /// Unlike Setup, which empties the label for an unlisted layer, this handler returns early and
    /// keeps the previous text.
    /// </summary>
    private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
    {
        StaticString currentLayer = e.TargetLayerDescriptor;
        if (!this.scanViewNamesByDescriptorName.ContainsKey(currentLayer))
        {
            return;
        }

        this.ScanLabel.Text = (string)this.scanViewNamesByDescriptorName[currentLayer];
    }
}
