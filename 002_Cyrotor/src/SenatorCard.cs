/*
 * Senator card that adds slot states to the base card. A bound politics shows the main group with
 * the representative hero's senate skills, while an unbound slot shows a locked or empty
 * placeholder icon and disables the card. Bind runs the base Bind and then records the locked
 * flag, the client and the highlight target. Unbind unregisters the highlight before the base
 * clears its data. The mouse callbacks forward enter and leave events to the client with this card
 * as the argument.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SenatorCard : SenatorBaseCard
{
	public AgeTransform MainGroup;

	public Transform SenatorSkillItemPrefab;

	public AgePrimitiveLabel NoSkillsLabel;

	public AgePrimitiveLabel NoMatchingHeroLabel;

	public AgeTransform SenatorSkillsTable;

	public AgeControlHoverArea HoverArea;

	public AgeTransform LockedGroup;

	public AgePrimitiveImage LockIcon;

	public AgeTransform EmptyGroup;

	public AgePrimitiveImage EmptyIcon;

	public bool LockedSlot { get; private set; }

	public GuiHighlightBaseTarget HighlightTarget;

	private GameObject client;

	public void Bind(GuiPolitics guiPolitics, bool lockedSlot, GameObject client = null)
	{
		this.Bind(guiPolitics);
		this.LockedSlot = lockedSlot;
		this.client = client;
		if (this.GuiPolitics != null)
		{
			// The highlight target is keyed by the politics name, and only when a politics is
			// bound.
			this.HighlightTarget.Specify(this.GuiPolitics.Name);
		}
	}

	public override void Unbind()
	{
		this.client = null;
		this.HighlightTarget.Unregister();
		base.Unbind();
	}

	public override void Refresh()
	{
		base.Refresh();
		if (this.GuiPolitics != null)
		{
			this.MainGroup.Visible = true;
			this.LockedGroup.Visible = false;
			this.EmptyGroup.Visible = false;
			base.AgeTransform.Enable = true;
			// Every existing skill item is unbound before reuse, so items left over from a
			// previous hero release their tooltip data.
			foreach (SenatorSkillItem senatorSkillItem in this.SenatorSkillsTable.GetChildren<SenatorSkillItem>(true))
			{
				senatorSkillItem.Unbind();
			}
			if (this.RepresentativeGuiHero != null)
			{
				this.NoMatchingHeroLabel.Visible = false;
				// The skills are materialized once, so the empty check, the reservation and the
				// table refresh all use the same sequence.
				List<GuiSkill> senateSkills = this.RepresentativeGuiHero.GetSenateGuiSkills().ToList<GuiSkill>();
				this.NoSkillsLabel.Visible = (senateSkills.Count == 0);
				this.SenatorSkillsTable.Visible = !this.NoSkillsLabel.Visible;
				if (this.SenatorSkillsTable.Visible)
				{
					// Exactly one child is reserved per skill, and RefreshSenatorSkillItem then
					// binds each skill to its row.
					this.SenatorSkillsTable.ReserveChildren(senateSkills.Count, this.SenatorSkillItemPrefab, "SenatorSkillItem");
					this.SenatorSkillsTable.RefreshChildrenIList(senateSkills, new AgeTransform.RefreshTableItem<GuiSkill>(this.RefreshSenatorSkillItem));
				}
			}
			else
			{
				this.NoMatchingHeroLabel.Visible = true;
				this.NoSkillsLabel.Visible = false;
				this.SenatorSkillsTable.Visible = false;
			}
		}
		else
		{
			AgePrimitiveImage agePrimitiveImage;
			if (this.LockedSlot)
			{
				this.LockedGroup.Visible = true;
				this.EmptyGroup.Visible = false;
				agePrimitiveImage = this.LockIcon;
			}
			else
			{
				this.EmptyGroup.Visible = true;
				this.LockedGroup.Visible = false;
				agePrimitiveImage = this.EmptyIcon;
			}
			base.AgeTransform.Enable = false;
			this.MainGroup.Visible = false;
			// The icon is scaled relative to an upscale factor of 1.5, so a 64-pixel image at
			// factor 3 becomes 128. The negative half offsets then center it on its anchor.
			float imageWidth = agePrimitiveImage.Image.width;
			float imageHeight = agePrimitiveImage.Image.height;
			agePrimitiveImage.AgeTransform.Width = imageWidth * (AgeUtils.CurrentUpscaleFactor() / 1.5f);
			agePrimitiveImage.AgeTransform.PixelOffsetLeft = -0.5f * agePrimitiveImage.AgeTransform.Width;
			agePrimitiveImage.AgeTransform.Height = imageHeight * (AgeUtils.CurrentUpscaleFactor() / 1.5f);
			agePrimitiveImage.AgeTransform.PixelOffsetTop = -0.5f * agePrimitiveImage.AgeTransform.Height;
		}
	}

	/// <summary>
	/// Rows without a SenatorSkillItem component are left unbound.
	/// </summary>
	private void RefreshSenatorSkillItem(AgeTransform tableItem, GuiSkill senatorGuiSkill, int index)
	{
		SenatorSkillItem component = tableItem.GetComponent<SenatorSkillItem>();
		if (component != null)
		{
			component.Bind(senatorGuiSkill);
		}
	}

	/// <summary>
	/// Does nothing until Bind has supplied a client.
	/// </summary>
	private void OnMouseEnterCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnMouseEnter", this);
		}
	}

	private void OnMouseLeaveCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnMouseLeave", this);
		}
	}
}
