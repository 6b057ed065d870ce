using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Shows the hero assigned to a garrison or colonized star system, or the empty-slot image when
/// none is assigned.
/// </summary>
public class GuiTableCellAssignedHero : GuiTableCell
	{
		public AgePrimitiveImage Portrait;

		public AgePrimitiveImage EmptyAssignment;

		public AgeControlButton SelectionButton;

		private GuiHero guiHero;

		public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
		{
			// The base is always bound as non-interactive. The flag only controls whether the
			// selection button is visible.
			base.Bind(columnInfo, data, false);
			this.SelectionButton.Visible = interactive;
		}

		public override void Refresh()
		{
			base.Refresh();
			Hero hero = null;
			this.guiHero = null;
			if (this.data is GuiGarrison)
			{
				hero = (this.data as GuiGarrison).AssignedHero;
			}
			else if (this.data is GuiColonizedStarSystem)
			{
				hero = (this.data as GuiColonizedStarSystem).AssignedHero;
			}
			if (hero != null)
			{
				this.guiHero = new GuiHero(hero);
			}
			if (this.guiHero != null)
			{
				this.EmptyAssignment.AgeTransform.Visible = false;
				this.Portrait.AgeTransform.Visible = true;
				this.Portrait.Image = this.guiHero.GetImage(Gui.ImageSize.Large);
				this.Tooltip.Class = "Hero";
				this.Tooltip.Content = this.guiHero.Hero.Name;
				this.Tooltip.Target = this.guiHero;
				this.Tooltip.Context = null;
				// Sorts by localized hero title, and empty slots sort as an empty string.
				// Comparable is only set here, so sorting before Refresh uses the value from Bind.
				this.Comparable = Gui.Localize(this.guiHero.Title);
			}
			else
			{
				this.Portrait.AgeTransform.Visible = false;
				this.EmptyAssignment.AgeTransform.Visible = true;
				this.Tooltip.ReleaseData();
				this.Comparable = string.Empty;
			}
		}

		public override void Unbind()
		{
			this.guiHero = null;
			this.Tooltip.ReleaseData();
			base.Unbind();
		}
	}
