/*
 * Shows one quest as a card with an icon, a title, a category label and a pin toggle. Bind wraps
 * the quest in a GuiQuest, fills the widgets and shows the pin only while the quest is in
 * progress. Unbind restores the default texture and empty texts. Clicks go by SendMessage to the
 * client given to Bind, so a card bound without a client ignores them.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using UnityEngine.UI;

using GuiExtendedElement = Cyrotor.Unity.Gui.ExtendedGuiElement;

using Cyrotor.Unity.Audio;

/// <summary>
/// intended to display a Quest.
/// </summary>
public class QuestCard : GuiBehaviour
{
   public AgeControlToggle PinToggle;
   public AgePrimitiveImage Icon;
   public AgePrimitiveLabel Title;
   public AgePrimitiveLabel Category;
   public Texture2D DefaultTexture;

   private GameObject client;

   public GuiQuest GuiQuest { get; private set; }

   public void ShowPin(bool state)
   {
      PinToggle.Visible = state;
      // With the pin shown, the title keeps clear of the toggle's width plus twice its right
      // margin. For example, width 20 and margin 4 give 28; otherwise the margin is just 4.
      Title.AgeTransform.PixelMarginRight = PinToggle.Visible ? PinToggle.AgeTransform.Width + 2.0f * PinToggle.AgeTransform.PixelMarginRight : PinToggle.AgeTransform.PixelMarginRight;
   }

   public void Bind(Quest quest, GameObject client = null)
   {
      GuiQuest = new GuiQuest(quest);
      this.client = client;

      Icon.Image = GuiQuest.GetImage(Gui.ImageSize.Quest);
      Title.Text = GuiQuest.Title;
      Category.Text = Gui.Localize("%QuestType" + GuiQuest.SubCategory + "Title");

      ShowPin(GuiQuest.State == QuestState.InProgress);
   }

   public void Unbind()
   {
      this.client = null;

      Icon.Image = DefaultTexture;
      Title.Text = string.Empty;
      Category.Text = string.Empty;
      GuiQuest = null;
   }

   private void OnClickCb(GameObject o = null)
   {
      if (client != null)
      {
         client.SendMessage("OnQuestSelectedCb", this);
      }
   }

   private void OnPinCb(GameObject o = null)
   {
      if (client != null)
      {
         client.SendMessage("OnActiveQuestSelectedCb", this);
         Gui.PlaySound(0xC9EBAA7F);
      }
   }
}
