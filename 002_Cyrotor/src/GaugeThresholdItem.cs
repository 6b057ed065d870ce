/*
 * Places one threshold marker on a gauge at PercentLeft = value. The marker is enabled only when
 * failureInfos is empty, and failureInfos must not be null because its Count is read first. The
 * icon and tooltip come from a GUI element named prefix + "Threshold" + index; for example, prefix
 * "Gauge" with index 2 gives "GaugeThreshold2". Without that element, the icon is hidden and the
 * tooltip data is released.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui;

public class GaugeThresholdItem : GuiBehaviour
{
	public void Bind(int index, float value, string prefix, List<FailureInfo> failureInfos)
	{
		base.AgeTransform.Enable = (failureInfos.Count == 0);
		GuiElement guiElement = Gui.GetGuiElement(prefix + "Threshold" + index.ToString());
		if (guiElement != null)
		{
			this.SeparatorIcon.Visible = true;
			this.SeparatorIcon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Medium, null);
			this.Tooltip.Content = Gui.FormatFailureInfos(Gui.Localize(guiElement.Description), failureInfos);
		}
		else
		{
			this.SeparatorIcon.Visible = false;
			this.Tooltip.ReleaseData();
		}
		base.AgeTransform.PercentLeft = value;
		if (this.Highlight != null)
		{
			this.Highlight.Specify(index.ToString());
		}
	}

	public AgePrimitiveImage SeparatorIcon;

	public AgeTooltip Tooltip;

	public GuiHighlightBaseTarget Highlight;
}
