/*
 * Describes a minigame and lists its participants. The target must supply a title, a description,
 * a small image and a list of GuiEmpire entries through four separate interfaces, checked in that
 * order. A failed check hides the panel and returns, so fields set by earlier checks stay set. The
 * participant table gets one row per empire, each showing that empire's leader and faction. The
 * table is arranged before the panel, so the panel sees the table's final size.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureMinigameTeam : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		// Context must be non-null even though nothing below reads it.
		if (context == null)
		{
			this.FailAndHide("Context is null.", new object[0]);
			return;
		}
		ITitleProvider titleProvider = this.target as ITitleProvider;
		if (titleProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a ITitleProvider.", new object[]
			{
				this.target
			});
			return;
		}
		this.Title.Text = titleProvider.Title;
		IDescriptionProvider descriptionProvider = this.target as IDescriptionProvider;
		if (descriptionProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IDescriptionProvider.", new object[]
			{
				this.target
			});
			return;
		}
		this.Description.Text = descriptionProvider.Description;
		IImageProvider imageProvider = this.target as IImageProvider;
		if (imageProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IImageProvider.", new object[]
			{
				this.target
			});
			return;
		}
		this.Icon.Image = imageProvider.GetImage(Gui.ImageSize.Small);
		IEmpireListProvider empireListProvider = this.target as IEmpireListProvider;
		if (empireListProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IEmpireListProvider.", new object[]
			{
				this.target
			});
			return;
		}
		List<GuiEmpire> guiEmpires = empireListProvider.GuiEmpires;
		// Reserving first gives the table rows built from ParticipantPrefab, one per empire, which
		// the refresh callback then fills by index.
		this.ParticipantsTable.ReserveChildren(guiEmpires.Count, this.ParticipantPrefab, "Item");
		this.ParticipantsTable.RefreshChildrenIList<GuiEmpire>(guiEmpires, new AgeTransform.RefreshTableItem<GuiEmpire>(this.RefreshParticipantLine));
		this.ParticipantsTable.ArrangeChildren(false);
		base.AgeTransform.ArrangeChildren(false);
	}

	/// <summary>
	/// Row callback: the row must carry an AgePrimitiveLabel, which receives the empire's leader
	/// and faction text formatted relative to the player's empire.
	/// </summary>
	private void RefreshParticipantLine(AgeTransform item, GuiEmpire guiEmpire, int index)
	{
		AgePrimitiveLabel component = item.GetComponent<AgePrimitiveLabel>();
		component.Text = guiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, true, true);
	}

	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Title;

	public AgePrimitiveLabel Description;

	public AgeTransform ParticipantsTable;

	public Transform ParticipantPrefab;
}
