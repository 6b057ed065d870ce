using UnityEngine;

// Token: 0x02003F87 RID: 16263
public class FactionCard : GuiBehaviour
{
	// Token: 0x17001AE6 RID: 6886
	// (get) Token: 0x0600F71F RID: 63263 RVA: 0x004CFE17 File Offset: 0x004CE017
	// (set) Token: 0x0600F720 RID: 63264 RVA: 0x004CFE1F File Offset: 0x004CE01F
	public GuiFaction GuiFaction { get; private set; }

	// Token: 0x0600F721 RID: 63265 RVA: 0x004CFE28 File Offset: 0x004CE028
	public void Bind(GuiFaction guiFaction, GameObject client)
	{
		this.GuiFaction = guiFaction;
		this.client = client;
		this.FactionStillPortrait.Image = this.GuiFaction.GetImage(Gui.ImageSize.Leader);
		this.FactionTitle.Text = this.GuiFaction.Title;
		this.BindPortrait();
		// The warning group appears only for custom factions that are not fully valid.
		this.PartialValidityGroup.Visible = (guiFaction.IsCustom && !guiFaction.Faction.IsFullyValidCustomFaction(false));
	}

	// Token: 0x0600F722 RID: 63266 RVA: 0x004CFEA0 File Offset: 0x004CE0A0
	public void BindPortrait()
	{
		if (this.FactionPortrait != null)
		{
			// When the model loads, the animated portrait replaces the still image. Otherwise the
			// still image is shown. The portrait transform is made visible in both cases.
			GameObject gameObject = this.GuiFaction.LoadModel(false);
			if (gameObject != null)
			{
				this.FactionStillPortrait.Visible = false;
				this.FactionPortrait.Bind(gameObject, null, true, true, null, null, null);
			}
			else
			{
				this.FactionStillPortrait.Visible = true;
			}
			this.FactionPortrait.AgeTransform.Visible = true;
		}
	}

	// Token: 0x0600F723 RID: 63267 RVA: 0x004CFF1A File Offset: 0x004CE11A
	public void Unbind()
	{
		this.PartialValidityGroup.Visible = false;
		this.FactionTitle.Text = string.Empty;
		this.FactionStillPortrait.Image = null;
		this.GuiFaction = null;
		this.UnbindPortrait();
	}

	// Token: 0x0600F724 RID: 63268 RVA: 0x004CFF55 File Offset: 0x004CE155
	public void UnbindPortrait()
	{
		if (this.FactionPortrait != null)
		{
			this.FactionPortrait.Unbind();
		}
	}

	// Token: 0x0600F725 RID: 63269 RVA: 0x004CFF73 File Offset: 0x004CE173
	private void OnToggleFactionCb(GameObject obj)
	{
		// The faction is sent, not the card, so the receiver gets the GuiFaction.
		this.client.SendMessage("OnToggleGuiFaction", this.GuiFaction);
		Gui.PlaySound(3860319225U);
	}

	// Token: 0x0600F726 RID: 63270 RVA: 0x004CFF97 File Offset: 0x004CE197
	private void OnDoubleClickFactionCb(GameObject obj)
	{
		this.client.SendMessage("OnDoubleClickGuiFaction", this.GuiFaction);
	}

	// Token: 0x04008A26 RID: 35366
	public AgeControlToggle SelectionToggle;

	// Token: 0x04008A27 RID: 35367
	public AgePrimitiveImage FactionStillPortrait;

	// Token: 0x04008A28 RID: 35368
	public AnimatedPortraitDisplay FactionPortrait;

	// Token: 0x04008A29 RID: 35369
	public AgePrimitiveLabel FactionTitle;

	// Token: 0x04008A2A RID: 35370
	public AgeTransform PartialValidityGroup;

	private GameObject client;
}
