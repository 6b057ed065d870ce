/*
 * Sizes a button frame to fit its localized label text plus the label's left and right pixel
 * margins. In CENTER mode it then offsets the frame left by half its width.
 */
using System.Text;
using UnityEngine;

public class GuiButtonAligner : GuiBehaviour
{
    public AgeTransform ButtonFrame;

    public AgePrimitiveLabel ButtonText;

    public ButtonAlignmentMode AlignmentMode;

    private StringBuilder stringBuilder = new StringBuilder();

    public void Align()
    {
        if (ButtonFrame != null && ButtonText != null && ButtonText.Font != null)
        {
            string text = Gui.Localize(ButtonText.Text);
            // The width is measured on the line that AgeUtils.CleanLine writes into the reused
            // builder, not on the raw localized text.
            AgeUtils.CleanLine(text, ref stringBuilder);
            ButtonFrame.Width = ButtonText.Font.ComputeTextWidth(stringBuilder.ToString(), ButtonText.UsedSize, ButtonText.ForceCaps) + (float)ButtonText.AgeTransform.PixelMarginLeft + (float)ButtonText.AgeTransform.PixelMarginRight;
            if (AlignmentMode == ButtonAlignmentMode.CENTER)
            {
                // For example, a 120-pixel frame gets an offset of -60.
                ButtonFrame.PixelOffsetLeft = -0.5f * ButtonFrame.Width;
            }
        }
    }
}
