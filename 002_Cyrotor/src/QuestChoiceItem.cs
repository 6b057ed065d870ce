/*
 * Displays one objective set of a quest step as a selectable choice, with a localized title, an
 * icon and a tooltip. Bind looks up the quest's gui element, then the objective-set element by
 * step name and set index, and fills the widgets from it. If either lookup yields null, it logs a
 * warning and leaves the widgets as they were. A double-click sends OnObjectiveValidated to the
 * bound client, if there is one.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using UnityEngine.UI;


using GuiExtendedElement = Cyrotor.Unity.Gui.ExtendedGuiElement;

public class QuestChoiceItem : GuiBehaviour
{
   public AgePrimitiveLabel Title;
   public AgePrimitiveImage Icon;
   public AgePrimitiveImage Background;
   public AgeModifierSet ModifierSet;

   private GameObject client;

   public GuiQuest GuiQuest { get; private set; }
   public QuestStep Step { get; set; }
   public QuestObjectiveSet ObjectiveSet { get; private set; }

   public void Bind(GuiQuest guiQuest, QuestStep step, QuestObjectiveSet objectiveSet, GameObject client)
   {
      this.GuiQuest = guiQuest;
      this.Step = step;
      this.ObjectiveSet = objectiveSet;
      this.client = client;

      QuestGuiElement questGuiElement = this.GuiQuest.QuestGuiElement;
      if (questGuiElement != null)
      {
         // Entries are keyed by step name together with objective set index, so two sets of one
         // step get their own titles and icons.
         QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = questGuiElement.GetObjectiveSetGuiElement(step.Name, this.ObjectiveSet.Index);
         if (objectiveSetGuiElement != null)
         {
            Title.Text = this.GuiQuest.Localize(objectiveSetGuiElement.Title);

            // The hint built from the quest and the objective set becomes the tooltip target, and
            // its TooltipClass picks the tooltip class.
            GuiQuestObjectiveHint guiQuestObjectiveHint = new GuiQuestObjectiveHint(guiQuest, objectiveSet);
            AgeTransform.AgeTooltip.Class = guiQuestObjectiveHint.TooltipClass;
            AgeTransform.AgeTooltip.Content = guiQuest.Name;
            AgeTransform.AgeTooltip.Target = guiQuestObjectiveHint;
            AgeTransform.AgeTooltip.Content = this.GuiQuest.Localize(objectiveSetGuiElement.Description);

            // The icon starts with no texture and a white tint. A found element supplies both. A
            // missing texture falls back to Unity's plain white texture and logs a warning.
            Cyrotor.Unity.Gui.ExtendedGuiElement choiceGuiElement = FindChoiceGuiElement(objectiveSetGuiElement);
            Texture2D image = null;
            Color imageColor = Color.white;
            if (choiceGuiElement != null)
            {
               image = Gui.GetTexture(choiceGuiElement, Gui.ImageSize.Medium);
               imageColor = choiceGuiElement.Color;
            }

            if (image == null)
            {
               image = Texture2D.whiteTexture;
               Quest.LogWarning("[Quests] Could not find Small icon texture for step gui element {0} objective set {2} in quest gui element {1}", new object[]
               {
               step.Name,
               questGuiElement.Name,
               objectiveSet.Index
               });
            }

            Icon.Image = image;
            Icon.TintColor = imageColor;
         }
         else
         {
            Quest.LogWarning("[Quests] the quest gui element named {0} has missing information for step {1}, objective set {2}.", new object[]
			{
            guiQuest.Name,
            step.Name,
            objectiveSet.Index
			});
         }
      }
      else
      {
         Quest.LogWarning("[Quests] gui element named {0} does not exist or is invalid.", new object[]
		{
         guiQuest.Name
		});
      }
   }

   /// <summary>
   /// Clears the title and the references but leaves the icon and tooltip as last set.
   /// </summary>
   public void Unbind()
   {
      Title.Text = string.Empty;
      this.GuiQuest = null;
      this.Step = null;
      this.ObjectiveSet = null;
      this.client = null;
   }

   private ExtendedGuiElement FindChoiceGuiElement(QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement)
   {
      // Coopetitive quests look up the element by the objective set's TeamName, and every other
      // quest type by its PoliticsName.
      if (this.GuiQuest.Quest.GetQuestType() == QuestType.Coopetitive)
      {
         return Gui.GetExtendedGuiElement(objectiveSetGuiElement.TeamName);
      }

      return Gui.GetExtendedGuiElement(objectiveSetGuiElement.PoliticsName);
   }

   private void OnDoubleClickCb(GameObject obj)
   {
      if (this.client != null)
      {
         this.client.SendMessage("OnObjectiveValidated", this);
      }
   }
}
