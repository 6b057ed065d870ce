/// <summary>
/// Wraps an empire improvement that unlocks a deck of battle plays. At construction it resolves
/// each play listed in the deck's gui element to a GuiBattlePlayCard wrapper from the provider
/// service.
/// </summary>
public class GuiPlayDeck : GuiUnlock, IGuiPlayArrayProvider
{
   /// <summary>
   /// Stays null when the gui element lists no unlocked plays; otherwise it holds one entry per
   /// listed play, in the same order.
   /// </summary>
   private GuiBattlePlayCard[] unlockedPlays;

   public GuiPlayDeck(EmpireImprovementDefinition empireImprovementPlayDeck) : base(empireImprovementPlayDeck)
   {
      if (this.PlayDeckGuiElement.UnlockedPlays != null)
      {
         var length = this.PlayDeckGuiElement.UnlockedPlays.Length;
         this.unlockedPlays = new GuiBattlePlayCard[length];
         for (int i = 0; i < length; i++)
         {
            this.unlockedPlays[i] = Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.PlayDeckGuiElement.UnlockedPlays[i]);
         }
      }
   }

   public PlayDeckGuiElement PlayDeckGuiElement
   {
      // Null when the gui element is not a PlayDeckGuiElement.
      get { return this.guiElement as PlayDeckGuiElement; }
   }

   public override string Category
   {
      get
      {
         return "CategoryBattlePlayDeck";
      }
   }

   public override UnityEngine.Color SubCategoryColor
   {
      get
      {
         return Gui.GetColor("SubCategoryMilitary", false);
      }
   }

   public override string TooltipClass
   {
      get { return "PlayDeck"; }
   }

   public GuiBattlePlayCard[] UnlockedPlays
   {
      get
      {
         return this.unlockedPlays;
      }
   }
}
