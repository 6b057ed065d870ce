/*
 * Shows where a fleet is or where it is heading. It sets an orbiting or moving status icon with
 * its description as tooltip, plus the name of the orbited node or of the path's destination node.
 * Bind tracks a fleet only when the garrison is one. The Fleet setter moves the Refreshed handler
 * between fleets, so Fleet_Refreshed redraws a shown cell, and Unbind clears it.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class GuiTableCellFleetStatus : GuiTableCellText
{
	public GuiTableCellFleetStatus()
	{
	}

	public Fleet Fleet
	{
		get
		{
			return this.privateFleet;
		}
		private set
		{
			if (this.privateFleet != null)
			{
				this.privateFleet.Refreshed -= this.Fleet_Refreshed;
			}
			this.privateFleet = value;
			if (this.privateFleet != null)
			{
				this.privateFleet.Refreshed += this.Fleet_Refreshed;
			}
		}
	}

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);
		// Rows must be GuiGarrison objects, because IsFleet is read without a null check.
		GuiGarrison guiGarrison = this.data as GuiGarrison;
		// Non-fleet garrisons leave Fleet null, so Refresh keeps only the base text and icon.
		if (guiGarrison.IsFleet)
		{
			this.Fleet = guiGarrison.Fleet;
		}
	}

	public override void Refresh()
	{
		base.Refresh();
		if (this.Fleet != null)
		{
			Cyrotor.Unity.Gui.GuiElement guiElement;
			// Stays null for a moving fleet without a path, which makes the label show "?".
			GameNode gameNode = null;
			if (this.Fleet.Position.IsInOrbit)
			{
				guiElement = Gui.GetGuiElement("FleetStatusOrbiting");
				this.StatusIcon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
				this.StatusIcon.AgeTransform.AgeTooltip.Content = guiElement.Description;
				gameNode = this.Fleet.Position.GetOrbit();
			}
			else
			{
				guiElement = Gui.GetGuiElement("FleetStatusMoving");
				this.StatusIcon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
				this.StatusIcon.AgeTransform.AgeTooltip.Content = guiElement.Description;
				if (this.Fleet.Path != null)
				{
					NodePosition destination = this.Fleet.Path.Destination;
					// Destination is a position, so the positioning service maps it to the node
					// whose name is shown.
					gameNode = Services.GetService<IPositioningService>().GetGameNode(destination);
				}
			}
			if (gameNode != null)
			{
				this.Label.Text = gameNode.LocalizedName;
			}
			else
			{
				this.Label.Text = "?";
			}
			// Rows sort by the shown node name, "?" included.
			this.Comparable = this.Label.Text;
		}
	}

	public override void Unbind()
	{
		// Assigning null through the setter unsubscribes Fleet_Refreshed before the base unbinds.
		this.Fleet = null;
		base.Unbind();
	}

	private void Fleet_Refreshed(object sender)
	{
		if (!this.Shown)
		{
			return;
		}
		this.Refresh();
	}

	public AgePrimitiveImage StatusIcon;

	private Fleet privateFleet;
}
