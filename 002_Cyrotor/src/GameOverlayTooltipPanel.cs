/*
 * Shows a cursor-following tooltip with the gui service's overlay failure text. Its parent must
 * call OnParentShow and OnParentHide to subscribe and unsubscribe. The panel hides itself when
 * there is neither a message nor any failure info. Otherwise it formats both into the label and
 * fits its height to the label plus margins.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GameOverlayTooltipPanel : GuiPanel
{
	public AgePrimitiveLabel Label;

	public void OnParentShow()
	{
		IGuiService guiService = Services.GetService<IGuiService>();
		Gui.AssertNotNull(guiService);
		guiService.OverlayFailureInfosChanged += GuiService_OverlayFailureInfosChanged;
	}

	public void OnParentHide()
	{
		IGuiService guiService = Services.GetService<IGuiService>();
		if (guiService != null)
		{
			guiService.OverlayFailureInfosChanged -= GuiService_OverlayFailureInfosChanged;
		}
	}

	private void GuiService_OverlayFailureInfosChanged(object sender, FailureInfosEventArgs e)
	{
		if (string.IsNullOrEmpty(e.Message) && (e.FailureInfos == null || e.FailureInfos.Count == 0))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		base.AgeTransform.Visible = true;
		Label.Text = Gui.FormatFailureInfos(e.Message, e.FailureInfos);
		base.AgeTransform.Height = Label.AgeTransform.Height + Label.AgeTransform.PixelMarginBottom + Label.AgeTransform.PixelMarginTop;
	}

	private void Update()
	{
		if (base.AgeTransform.Visible)
		{
			// The offset of 10 and 6 from the cursor keeps the tooltip beside the pointer instead
			// of under it.
			base.AgeTransform.X = AgeManager.Instance.Cursor.x + 10f;
			base.AgeTransform.Y = AgeManager.Instance.Cursor.y + 6f;
		}
	}
}
