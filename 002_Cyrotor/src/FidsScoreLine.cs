/*
 * Draws one score line as a symbol plus a row of cells, one per threshold after the first, that
 * light up when the score passes each threshold. Bind creates and tints the cells once, then
 * RefreshSimple sets their opacity at once, while Refresh animates the same result with staggered
 * start delays. Refresh also picks the caption whose range holds the value.
 */
using UnityEngine;

// Token: 0x02003FF0 RID: 16368
public class FidsScoreLine : GuiBehaviour
{
	// Token: 0x0600FA2E RID: 64046 RVA: 0x004DA478 File Offset: 0x004D8678
	public void Bind(string symbol, FidsiParametersGuiElement.FidsThreshold[] thresholds, Color color)
	{
		this.Icon.Text = symbol;
		this.ScoreCellsTable.StrictVisibility = true;
		// Threshold 0 gets no cell and only supplies the default caption, so cell i-1 stands for
		// threshold i.
		this.ScoreCellsTable.ReserveChildren(thresholds.Length - 1, this.ScoreCellPrefab, "Item");
		this.ScoreCellsTable.ArrangeChildren(false);
		if (this.Caption != null)
		{
			// The caption's left margin is read from the table's position and width after
			// ArrangeChildren has placed the cells, plus a 6-pixel gap scaled for the display.
			this.Caption.AgeTransform.PixelMarginLeft = this.ScoreCellsTable.X + this.ScoreCellsTable.Width + 6f * AgeUtils.CurrentUpscaleFactor();
		}
		for (int i = 1; i < thresholds.Length; i++)
		{
			AgeTransform ageTransform = this.ScoreCellsTable.Children[i - 1];
			ageTransform.AgePrimitive.TintColor = color;
		}
	}

	// Token: 0x0600FA2F RID: 64047 RVA: 0x00027CB1 File Offset: 0x00025EB1
	public void Unbind()
	{
	}

	// Token: 0x0600FA30 RID: 64048 RVA: 0x004DA570 File Offset: 0x004D8770
	public void RefreshSimple(float value, FidsiParametersGuiElement.FidsThreshold[] thresholds)
	{
		if (this.Caption != null)
		{
			this.Caption.Text = thresholds[0].Caption;
		}
		for (int i = 1; i < thresholds.Length; i++)
		{
			AgeTransform ageTransform = this.ScoreCellsTable.Children[i - 1];
			// A cell is lit only when the value is strictly above its threshold's MinValue; for
			// example 5 against MinValue 3 gives 0.8.
			ageTransform.Alpha = ((value <= thresholds[i].MinValue) ? 0.1f : 0.8f);
		}
	}

	// Token: 0x0600FA31 RID: 64049 RVA: 0x004DA5EC File Offset: 0x004D87EC
	public void Refresh(float value, FidsiParametersGuiElement.FidsThreshold[] thresholds, ref float delay)
	{
		if (this.Caption != null)
		{
			this.Caption.Text = thresholds[0].Caption;
		}
		float startDelayOffset = 0f;
		if (this.Icon.AgeModifierSet != null)
		{
			this.Icon.AgeModifierSet.ModifierItems[0].StartDelay = delay + startDelayOffset;
		}
		// The icon starts at delay and each cell 0.2 s after the previous one, so cells start at
		// delay+0.2, delay+0.4 and so on.
		startDelayOffset += 0.2f;
		for (int i = 1; i < thresholds.Length; i++)
		{
			// A later matching range replaces an earlier one, and with no match the caption stays
			// at thresholds[0].
			if (this.Caption != null && value > thresholds[i].MinValue && value <= thresholds[i].MaxValue)
			{
				this.Caption.Text = thresholds[i].Caption;
			}
			AgeTransform ageTransform = this.ScoreCellsTable.Children[i - 1];
			if (ageTransform.AgeFirstModifierSet != null)
			{
				if (value > thresholds[i].MinValue)
				{
					ageTransform.AgeFirstModifierSet.ModifierItems[0].SetValue(1, 0.8f);
				}
				else
				{
					ageTransform.AgeFirstModifierSet.ModifierItems[0].SetValue(1, 0.1f);
				}
				ageTransform.AgeFirstModifierSet.ModifierItems[0].StartDelay = delay + startDelayOffset;
			}
			else
			{
				ageTransform.Alpha = ((value <= thresholds[i].MinValue) ? 0.1f : 0.8f);
			}
			startDelayOffset += 0.2f;
		}
		if (this.Caption != null && this.Caption.AgeModifierSet != null)
		{
			this.Caption.AgeModifierSet.ModifierItems[0].StartDelay = delay + 0.4f;
		}
		// Each refreshed line moves the shared delay on by 0.3 s, so consecutive lines begin their
		// animations one after another.
		delay += 0.3f;
	}

	// Token: 0x04008BD8 RID: 35800
	private const float DelayPerLine = 0.3f;

	// Token: 0x04008BD9 RID: 35801
	private const float ItemDelay = 0.2f;

	// Token: 0x04008BDA RID: 35802
	public AgePrimitiveLabel Icon;

	// Token: 0x04008BDB RID: 35803
	public AgeTransform ScoreCellsTable;

	// Token: 0x04008BDC RID: 35804
	public Transform ScoreCellPrefab;

	// Token: 0x04008BDD RID: 35805
	public AgePrimitiveLabel Caption;

	// Token: 0x04008BDE RID: 35806
	public AgeTooltip Tooltip;
}
