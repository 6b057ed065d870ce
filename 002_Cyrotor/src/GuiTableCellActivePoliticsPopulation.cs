using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Shows the selected politics' support for the population named by the column, with the icon size
/// growing with the score.
/// </summary>
public class GuiTableCellActivePoliticsPopulation : GuiTableCell
	{
		public AgePrimitiveLabel ScoreLabel;

		public AgePrimitiveImage ScoreIcon;

		/// <summary>
		/// Not reflection based: the value comes from GetScoreForPopulation with the column name,
		/// so no property lookup is done.
		/// </summary>
		public override bool ReflectionBased
		{
			get
			{
				return false;
			}
		}

		public override void Refresh()
		{
			base.Refresh();
			GuiPoliticsInfoByPopulation guiPoliticsInfoByPopulation = this.data as GuiPoliticsInfoByPopulation;
			if (guiPoliticsInfoByPopulation != null)
			{
				float scoreForPopulation = guiPoliticsInfoByPopulation.GetScoreForPopulation(this.ColumnInfo.Name);
				StaticString imageSize = null;
				float iconSize = 0f;
				string tooltip = string.Empty;
				// Score bands: between 0 and 1 is small at 16px, exactly 1 is medium at 24px, and
				// above 1 is leader at 36px. Zero or less shows no icon and the "none" tooltip.
				if (scoreForPopulation > 0f && scoreForPopulation < 1f)
				{
					imageSize = Gui.ImageSize.Small;
					iconSize = 16f;
					tooltip = Gui.Localize("%StarSystemPopulationModalWindowSupportWeakDescription");
				}
				else if (scoreForPopulation > 1f)
				{
					imageSize = Gui.ImageSize.Leader;
					iconSize = 36f;
					tooltip = Gui.Localize("%StarSystemPopulationModalWindowSupportStrongDescription");
				}
				else if (scoreForPopulation == 1f)
				{
					imageSize = Gui.ImageSize.Medium;
					iconSize = 24f;
					tooltip = Gui.Localize("%StarSystemPopulationModalWindowSupportModerateDescription");
				}
				// Offsets of minus half the size centre the icon. Example: factor 1.5 and score 2
				// give 54px with offsets -27.
				iconSize *= AgeUtils.CurrentUpscaleFactor();
				if (imageSize != null && iconSize > 0f)
				{
					this.ScoreIcon.Visible = true;
					this.ScoreIcon.AgeTransform.Width = iconSize;
					this.ScoreIcon.AgeTransform.Height = iconSize;
					this.ScoreIcon.AgeTransform.PixelOffsetLeft = iconSize * -0.5f;
					this.ScoreIcon.AgeTransform.PixelOffsetTop = iconSize * -0.5f;
					this.ScoreIcon.Image = guiPoliticsInfoByPopulation.SelectedGuiPolitics.GetImage(imageSize);
					this.ScoreIcon.TintColor = guiPoliticsInfoByPopulation.SelectedGuiPolitics.Color;
					this.Tooltip.Content = tooltip;
				}
				else
				{
					this.ScoreIcon.Visible = false;
					this.Tooltip.Content = Gui.Localize("%StarSystemPopulationModalWindowSupportNoneDescription");
				}
			}
		}

		public override void SetComparable(object data)
		{
			GuiPoliticsInfoByPopulation guiPoliticsInfoByPopulation = this.data as GuiPoliticsInfoByPopulation;
			if (guiPoliticsInfoByPopulation != null)
			{
				base.Comparable = guiPoliticsInfoByPopulation.GetScoreForPopulation(this.ColumnInfo.Name);
			}
		}
	}
