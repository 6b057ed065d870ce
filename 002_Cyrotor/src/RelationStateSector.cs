/*
 * Draws one sector of a circular diplomacy display for a group of inspected empires, spanning
 * StartAngle to EndAngle. Bind requires a non-empty group and takes the relation state between the
 * watching empire and the group's first member. It replaces that state with Unknown when the
 * player's empire has no relation state with any group member. The resulting state's gui element
 * supplies the icon and the sector tint. Dimming moves the alpha between 0.6 and 1, either
 * animated or instantly.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;
using UnityEngine.UI;

using GuiExtendedElement = Cyrotor.Unity.Gui.ExtendedGuiElement;

public class RelationStateSector : GuiBehaviour
{
   public static readonly float DimAlphaFactor = 0.6f;
   public static readonly float RelationStateIconRadius = 0.275f;
   public static readonly float ArcSectorStartRadius = 0.2f;

   public AgePrimitiveImage RelationStateIcon;
   public AgePrimitiveSector RelationStateBackgroundSector;
   public AgePrimitiveLineRadial FirstRadialLine;
   public AgePrimitiveLineRadial LastRadialLine;
   public AgePrimitiveArc ArcSectorStart;
   public AgeModifierSet DimmingModifierSet;

   public GuiEmpire WatchingGuiEmpire { get; private set; }
   public List<GuiEmpire> InspectedGuiEmpiresGroup { get; private set; }
   public float StartAngle { get; private set; }
   public float EndAngle { get; private set; }
   public DiplomaticRelationState RelationState { get; private set; }
   public GuiExtendedElement GuiElement { get; private set; }
   private GuiWindow Client { get; set; }

   public void Bind(GuiEmpire watchingGuiEmpire, List<GuiEmpire> inspectedGuiEmpiresGroup, float startAngle, float endAngle, GuiWindow client)
   {
      Gui.AssertNotNull(inspectedGuiEmpiresGroup);
      Gui.Assert(inspectedGuiEmpiresGroup.Count > 0);
      this.WatchingGuiEmpire = watchingGuiEmpire;
      this.InspectedGuiEmpiresGroup = inspectedGuiEmpiresGroup;
      this.Client = client;
      this.StartAngle = startAngle;
      this.EndAngle = endAngle;
      this.RelationState = this.WatchingGuiEmpire.GetRelationStateWith(this.InspectedGuiEmpiresGroup[0]);
      DiplomaticRelationState diplomaticRelationState = null;
      // The loop stops at the first group member for which the player empire has a relation state.
      // Unknown is shown only if none has one, or if that first one is itself Unknown.
      for (int i = 0; i < this.InspectedGuiEmpiresGroup.Count; i++)
      {
         diplomaticRelationState = Gui.PlayerGuiEmpire.GetRelationStateWith(this.InspectedGuiEmpiresGroup[i]);
         if (diplomaticRelationState != null)
         {
            break;
         }
      }

      if (diplomaticRelationState == null || diplomaticRelationState.Name == DiplomaticRelationState.Names.Major.Unknown)
      {
         this.RelationState = GuiEmpire.GetDiplomaticRelationStateFromDatabase(DiplomaticRelationState.Names.Major.Unknown);
      }

      this.GuiElement = Gui.GetExtendedGuiElement(this.RelationState.Name);
      this.BindAngles();
      this.BindRelation();
      // Only the group's first empire decides whether the sector is enabled; the sector is
      // disabled once that empire has been eliminated.
      AgeTransform.Enable = !InspectedGuiEmpiresGroup[0].Empire.HasBeenEliminated;
   }

   public void Unbind()
   {
      this.WatchingGuiEmpire = null;
      this.InspectedGuiEmpiresGroup = null;
      this.Client = null;
      this.GuiElement = null;
   }

   public void EnableDimming(bool instant = false)
   {
      // Nothing happens when alpha already equals 0.6, so repeated calls start no new animation.
      if (this.AgeTransform.Alpha != DimAlphaFactor)
      {
         if (instant)
         {
            this.AgeTransform.Alpha = DimAlphaFactor;
         }
         else
         {
            this.DimmingModifierSet.AnimateTo("AgeTransform", "Alpha", DimAlphaFactor);
         }
      }
   }

   public void DisableDimming(bool instant = false)
   {
      if (this.AgeTransform.Alpha != 1.0f)
      {
         if (instant)
         {
            this.AgeTransform.Alpha = 1.0f;
         }
         else
         {
            this.DimmingModifierSet.AnimateTo("AgeTransform", "Alpha", 1.0f);
         }
      }
   }

   private void BindAngles()
   {
      this.RelationStateBackgroundSector.MinAngle = this.StartAngle;
      this.RelationStateBackgroundSector.MaxAngle = this.EndAngle;
      this.FirstRadialLine.Angle = this.StartAngle;
      this.LastRadialLine.Angle = this.EndAngle;
      this.ArcSectorStart.MinAngle = this.StartAngle;
      this.ArcSectorStart.MaxAngle = this.EndAngle;
      // The start arc spans the same angles at the fixed radius 0.2, inside the icon's radius.
      this.ArcSectorStart.Radius = ArcSectorStartRadius;
   }

   private void BindRelation()
   {
      this.RelationStateIcon.Image = Gui.GetTexture(this.GuiElement, Gui.ImageSize.Medium);
      this.RelationStateBackgroundSector.TintColor = this.GuiElement.Color;

      // The icon sits at the sector's middle angle at radius 0.275; a sector from 0 to 90 puts it
      // at 45.
      this.RelationStateIcon.AgeTransform.SetPolarCoordinates((StartAngle + EndAngle) * 0.5f, RelationStateIconRadius, false);
   }
}
