using System;
using Cyrotor.Unity.Gui;
using UnityEngine;

// Token: 0x02003FE6 RID: 16358
public class EventChoiceItem : GuiBehaviour
{
	// Token: 0x17001B68 RID: 7016
	// (get) Token: 0x0600FA0E RID: 64014 RVA: 0x004D9D4C File Offset: 0x004D7F4C
	// (set) Token: 0x0600FA0F RID: 64015 RVA: 0x004D9D54 File Offset: 0x004D7F54
	public Quest Quest
	{
		get
		{
			return this.quest;
		}
		private set
		{
			this.quest = value;
		}
	}

	// Token: 0x17001B69 RID: 7017
	// (get) Token: 0x0600FA10 RID: 64016 RVA: 0x004D9D5D File Offset: 0x004D7F5D
	// (set) Token: 0x0600FA11 RID: 64017 RVA: 0x004D9D65 File Offset: 0x004D7F65
	public QuestStep Step
	{
		get
		{
			return this.step;
		}
		private set
		{
			this.step = value;
		}
	}

	// Token: 0x17001B6A RID: 7018
	// (get) Token: 0x0600FA12 RID: 64018 RVA: 0x004D9D6E File Offset: 0x004D7F6E
	// (set) Token: 0x0600FA13 RID: 64019 RVA: 0x004D9D76 File Offset: 0x004D7F76
	public QuestObjectiveSet ObjectiveSet
	{
		get
		{
			return this.objectiveSet;
		}
		private set
		{
			this.objectiveSet = value;
		}
	}

	// Token: 0x0600FA14 RID: 64020 RVA: 0x004D9D80 File Offset: 0x004D7F80
	public void Bind(Quest quest, QuestStep step, QuestObjectiveSet questObjectiveSet, GameObject client, int rank, int maxItems, float initialDelay)
	{
		this.Quest = quest;
		this.Step = step;
		this.ObjectiveSet = questObjectiveSet;
		this.client = client;
		this.rank = rank;
		this.initialDelay = initialDelay;
		// Without a quest GUI element, the title and tooltip keep their previous text, the icon is
		// null and the tint is white.
		QuestGuiElement questGuiElement = Gui.GetGuiElement(quest.GuiElementName) as QuestGuiElement;
		Texture2D icon = null;
		Color color = Color.white;
		if (questGuiElement != null)
		{
			QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = questGuiElement.GetObjectiveSetGuiElement(this.Step.Name, this.ObjectiveSet.Index);
			if (objectiveSetGuiElement != null)
			{
				this.Title.Text = this.Quest.Localize(objectiveSetGuiElement.Title);
				ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(objectiveSetGuiElement.PoliticsName);
				if (extendedGuiElement != null)
				{
					icon = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Medium, null);
					color = extendedGuiElement.Color;
				}
				// Falls back to a transparent texture when the politics element or its texture is
				// missing.
				if (icon == null)
				{
					icon = Gui.GetTransparentTexture();
				}
				this.Tooltip.Content = quest.Localize(objectiveSetGuiElement.Description);
			}
		}
		string previewsText = string.Empty;
		bool isFirstPreview = true;
		// Previews are joined with newlines and no trailing separator, and isFirstPreview skips the
		// separator before the first one.
		for (int i = 0; i < questObjectiveSet.StartActionsPreview.Count; i++)
		{
			if (isFirstPreview)
			{
				isFirstPreview = false;
			}
			else
			{
				previewsText += "\n";
			}
			previewsText += questObjectiveSet.StartActionsPreview[i].ToGuiString(true);
		}
		this.Description.Text = quest.Localize(previewsText);
		this.Icon.Image = icon;
		this.Icon.TintColor = color;
		// Horizontal slot as a percentage: 3 items give 17, 50, 83 for ranks 0 to 2; 2 items give
		// 33, 66; 1 item gives 50. Any other count leaves the previous value.
		if (maxItems == 3)
		{
			this.percentLeft = 17f + 33f * this.rank;
		}
		else if (maxItems == 2)
		{
			this.percentLeft = 33f + 33f * this.rank;
		}
		else if (maxItems == 1)
		{
			this.percentLeft = 50f;
		}
	}

	// Token: 0x0600FA15 RID: 64021 RVA: 0x004D9F4C File Offset: 0x004D814C
	public void Unbind()
	{
		this.Quest = null;
		this.Step = null;
		this.ObjectiveSet = null;
		this.client = null;
	}

	// Token: 0x0600FA16 RID: 64022 RVA: 0x004D9F6C File Offset: 0x004D816C
	public void ShowAndFade()
	{
		for (int i = 0; i < this.FadeModifier.ModifierItems.Length; i++)
		{
			// The fade is staggered by 0.1 per rank. For example, initialDelay 0.1 and rank 2
			// start at 0.3.
			this.FadeModifier.ModifierItems[i].StartDelay = this.initialDelay + 0.1f * this.rank;
		}
		this.FadeModifier.StartModifiers(true);
		// Both translate values are equal, so the item is placed in its slot without sliding.
		this.TranslateModifier.ModifierItems[0].SetValue(0, this.percentLeft);
		this.TranslateModifier.ModifierItems[0].SetValue(1, this.percentLeft);
		base.AgeTransform.PercentLeft = this.percentLeft;
	}

	// Token: 0x0600FA17 RID: 64023 RVA: 0x004DA030 File Offset: 0x004D8230
	public void ShowSingle()
	{
		for (int i = 0; i < this.FadeModifier.ModifierItems.Length; i++)
		{
			this.FadeModifier.ModifierItems[i].StartDelay = 0f;
		}
		this.FadeModifier.ResetModifiers(false, false);
		this.TranslateModifier.ModifierItems[0].SetValue(0, 50f);
		this.TranslateModifier.ModifierItems[0].SetValue(1, 50f);
		base.AgeTransform.PercentLeft = 50f;
	}

	// Token: 0x0600FA18 RID: 64024 RVA: 0x004DA0EC File Offset: 0x004D82EC
	public void Hide()
	{
		for (int i = 0; i < this.FadeModifier.ModifierItems.Length; i++)
		{
			this.FadeModifier.ModifierItems[i].StartDelay = 0f;
		}
		this.FadeModifier.StartModifiers(false);
	}

	// Token: 0x0600FA19 RID: 64025 RVA: 0x004DA138 File Offset: 0x004D8338
	public void Select()
	{
		for (int i = 0; i < this.FadeModifier.ModifierItems.Length; i++)
		{
			this.FadeModifier.ModifierItems[i].StartDelay = 0f;
		}
		this.FadeModifier.ResetModifiers(false, false);
		this.TranslateModifier.ModifierItems[0].SetValue(0, this.percentLeft);
		// On selection the item slides from its own slot to the center.
		this.TranslateModifier.ModifierItems[0].SetValue(1, 50f);
		this.TranslateModifier.StartModifiers(true);
	}

	// Token: 0x0600FA1A RID: 64026 RVA: 0x004DA1E0 File Offset: 0x004D83E0
	private void OnSwitchCb(GameObject obj = null)
	{
		// The client is set only by Bind and cleared by Unbind.
		this.client.SendMessage("OnChoiceSelected", this);
		Gui.PlaySound(4244732026U);
	}

	// Token: 0x0600FA1B RID: 64027 RVA: 0x004DA1F9 File Offset: 0x004DA3F9
	private void OnDoubleClickCb(GameObject obj = null)
	{
		this.client.SendMessage("OnChoiceDoubleClick", this);
		Gui.PlaySound(4186688846U);
	}

	// Token: 0x04008BA8 RID: 35752
	public AgePrimitiveImage Icon;

	// Token: 0x04008BA9 RID: 35753
	public AgePrimitiveLabel Title;

	// Token: 0x04008BAA RID: 35754
	public AgePrimitiveLabel Description;

	// Token: 0x04008BAB RID: 35755
	public AgeControlToggle Toggle;

	// Token: 0x04008BAC RID: 35756
	public AgeModifierSet FadeModifier;

	// Token: 0x04008BAD RID: 35757
	public AgeModifierSet TranslateModifier;

	// Token: 0x04008BAE RID: 35758
	public AgeTooltip Tooltip;

	// Token: 0x04008BB4 RID: 35764
	private const float RankDelay = 0.1f;

	// Token: 0x04008BB5 RID: 35765
	private Quest quest;

	// Token: 0x04008BB6 RID: 35766
	private QuestStep step;

	// Token: 0x04008BB7 RID: 35767
	private QuestObjectiveSet objectiveSet;

	// Token: 0x04008BB8 RID: 35768
	private int rank;

	// Token: 0x04008BB9 RID: 35769
	private float percentLeft;

	// Token: 0x04008BBA RID: 35770
	private GameObject client;

	// Token: 0x04008BBB RID: 35771
	private float initialDelay = 0.1f;
}
