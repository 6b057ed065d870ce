/*
 * A drop that unlocks a battle play, named through an encounter play definition; it is always
 * constrained. The definition is resolved through FindReference and feeds the tooltip, the
 * curiosity effect info, the GUI title and the unlock. A play can be picked only while the
 * empire's play deck does not already hold it, and allocation asserts the same before unlocking.
 */
using Cyrotor;
using System;
using System.Xml.Serialization;
using UnityEngine;

public class DroppableReferencePlay : DroppableReference<EncounterPlayDefinition>, ICuriosityDroppable, IDroppableWithConstraint, IDroppableWithRewardAllocation
{
	private EncounterPlayDefinition encounterPlayDefinition;

	public EncounterPlayDefinition EncounterPlayDefinition
	{
		get
		{
			// Cached once found; while the lookup yields null it is retried on every read.
			if (this.encounterPlayDefinition == null)
			{
				this.encounterPlayDefinition = base.FindReference();
			}
			return this.encounterPlayDefinition;
		}
	}

	public override string Category
	{
		get
		{
			return GuiBattlePlayCard.CategoryBattlePlay;
		}
	}

	public override Texture2D CategoryIcon
	{
		get
		{
			return Gui.GetTexture(this.Category, Gui.ImageSize.Small, null);
		}
	}

	public override Color SubCategoryColor
	{
		get
		{
			return Gui.GetColor(this.Category, false);
		}
	}

	public bool Constrained
	{
		get
		{
			return true;
		}
	}

	public DroppableReferencePlay()
	{
	}

	public override void ComputeToolTipContent(AgeTooltip tooltip, Empire empire)
	{
		if (this.EncounterPlayDefinition != null)
		{
			GuiBattlePlayCard guiBattlePlayCard = Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.EncounterPlayDefinition);
			tooltip.Class = guiBattlePlayCard.TooltipClass;
			tooltip.Content = string.Empty;
			// The target is the definition itself; only the tooltip class comes from the card
			// wrapper.
			tooltip.Target = this.EncounterPlayDefinition;
			tooltip.Context = empire;
		}
		else
		{
			tooltip.Class = string.Empty;
			tooltip.Content = string.Empty;
			tooltip.Target = null;
			tooltip.Context = null;
		}
	}

	public CuriosityEffectInfo GetCuriosityEffectInfo(Empire empire, StarSystemNode starSystemNode)
	{
		return new CuriosityEffectInfo_Play(this.EncounterPlayDefinition);
	}

	void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
	{
		DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(departmentOfDefense);
		// Restates the CanBePicked condition as an assertion before the play is unlocked.
		Game.Assert(!departmentOfDefense.PlayDeckController.AvailablePlays.Contains(this.EncounterPlayDefinition), "{0} already knows {1}", new object[]
		{
			empire,
			this.Name
		});
		departmentOfDefense.UnlockPlay(this.EncounterPlayDefinition);
	}

	bool IDroppableWithConstraint.CanBePicked(Empire empire, params object[] parameters)
	{
		DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(departmentOfDefense);
		return !departmentOfDefense.PlayDeckController.AvailablePlays.Contains(this.EncounterPlayDefinition);
	}

	public override string ToGuiString()
	{
		return Gui.GetLocalizedTitle(this.EncounterPlayDefinition.Name);
	}
}
