/*
 * Shows one queued technology as a disk with its image, a turns label and a tooltip. Bind records
 * the queue position and makes the item draggable, with itself as the drag data. It colours the
 * item as in progress at position 0 and as queued otherwise. Refresh formats the remaining turns,
 * sizes and centres the turns group to that text, and shows the first-in-queue group only at
 * position 0. Activating the item asks the client to dequeue the technology.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using UnityEngine.UI;

using GuiExtendedElement = Cyrotor.Unity.Gui.ExtendedGuiElement;

using Cyrotor.Unity.Audio;

public class ResearchQueueItem : GuiBehaviour
{
   public AgeControlDragArea DragArea;
   public AgePrimitiveSector MainDisk;
   public AgePrimitiveSector Hover;
   public AgeControlButton Button;
   public AgeTooltip Tooltip;
   public AgeTransform FirstInQueueGroup;
   public AgeTransform TurnsGroup;
   public AgePrimitiveLabel TurnsLabel;
   public AgePrimitiveImage TechnologyImage;

   private int positionInQueue;
   private string turnValue = string.Empty;

   public GuiTechnology2 GuiTechnology { get; private set; }
   private ITechnologyItemClient Client { get; set; }
   private DepartmentOfScience DepartmentOfScience { get; set; }

   public void Bind(GuiTechnology2 guiTechnology, DepartmentOfScience departmentOfScience, ITechnologyItemClient client, int index, GameObject dragClient)
   {
      this.GuiTechnology = guiTechnology;
      this.Client = client;
      this.positionInQueue = index;
      this.DepartmentOfScience = departmentOfScience;
      // The drag area reports drag starts to dragClient and carries this item as its data object.
      this.DragArea.OnDragStartedObject = dragClient;
      this.DragArea.OnDragStartedDataObject = this;

      // Index 0 takes the InProgress state colours and later entries take Queued. Each key is the
      // prefix plus the state name.
      StaticString state = TechnologyItem2.TechnologyStateBackgroundPrefix + (index == 0 ? ScienceConstructibleElement.State.InProgress : ScienceConstructibleElement.State.Queued);
      MainDisk.TintColor = Gui.GetColor(state);
      TechnologyImage.Image = this.GuiTechnology.GetImage(Gui.ImageSize.Small);
      
      state = TechnologyItem2.TechnologyStateIconPrefix + (index == 0 ? ScienceConstructibleElement.State.InProgress : ScienceConstructibleElement.State.Queued);
      this.TechnologyImage.TintColor = Gui.GetColor(state);
      this.Tooltip.Class = this.GuiTechnology.TooltipClass;
      this.Tooltip.Content = this.GuiTechnology.Title;
      this.Tooltip.Target = this.GuiTechnology;
      this.Tooltip.Context = departmentOfScience.Empire;
   }

   public void Unbind()
   {
      this.Tooltip.ReleaseData();
      this.DepartmentOfScience = null;
      this.Client = null;
      this.GuiTechnology = null;
   }

   public void Refresh(int remainingTurns)
   {
      // Negative counts and int.MaxValue show the infinite marker instead of a number; for
      // example, 3 becomes "3[turnColored]".
      if (remainingTurns >= 0 && remainingTurns < int.MaxValue)
      {
         this.turnValue = string.Format("{0}[turnColored]", remainingTurns);
      }
      else
      {
         this.turnValue = "[infinite][turnColored]";
      }

      // The width is measured from the text before it is assigned: left margin plus text width
      // plus right margin. The left offset is then minus half of that, so a width of 40 gives an
      // offset of -20 and centres the group.
      this.TurnsGroup.Width = this.TurnsLabel.AgeTransform.PixelMarginLeft + this.TurnsLabel.Font.ComputeTextWidth(this.turnValue, this.TurnsLabel.UsedSize, this.TurnsLabel.ForceCaps, true) + this.TurnsLabel.AgeTransform.PixelMarginRight;
      this.TurnsGroup.PixelOffsetLeft = -0.5f * this.TurnsGroup.Width;

      this.TurnsLabel.AgeTransform.ComputeExtents();
      this.TurnsLabel.Text = turnValue;

      if (this.positionInQueue == 0)
      {
         this.FirstInQueueGroup.Visible = true;
         // At the head of the queue, the group's modifiers are started again on every refresh.
         this.FirstInQueueGroup.StartAllModifiers(true);
      }
      else
      {
         this.FirstInQueueGroup.Visible = false;
      }
   }

   private void OnActivateCb(GameObject obj = null)
   {
      this.Client.DequeueTechnology(this.GuiTechnology);
      this.Tooltip.DirtyTarget = true;
   }
}
