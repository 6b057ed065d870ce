/*
 * A drop that unlocks a law named through a technology definition reference, with a Constrained
 * flag defaulting to true. It can be picked only while the empire's senate does not list the law
 * as unlocked. Allocating the reward asks the empire's domestic affairs department to unlock it.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using UnityEngine;

public class DroppableReferenceLaw : DroppableReference<TechnologyDefinition>, IDroppableWithConstraint, IDroppableWithRewardAllocation
{
	private GuiLaw guiLaw;

	[XmlAttribute("Constrained")]
	[DefaultValue(true)]
	public bool Constrained
	{
		get;
		set;
	}

	public override string Category
	{
		get
		{
			return "CategoryLaw";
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
			return this.GuiLaw.GuiPolitics.Color;
		}
	}

	private GuiLaw GuiLaw
	{
		get
		{
			if (this.guiLaw == null)
			{
				// Fetched from the wrapper service on first use and cached.
				this.guiLaw = Gui.GuiWrapperProviderService.GetGuiLaw(this.Name);
			}
			return this.guiLaw;
		}
	}

	public DroppableReferenceLaw()
	{
		this.Constrained = true;
	}

	void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
	{
		if (empire == null)
		{
			// A null empire throws here, whereas CanBePicked returns false for it.
			throw new ArgumentNullException("empire");
		}
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
		if (departmentOfDomesticAffairs != null)
		{
			departmentOfDomesticAffairs.UnlockLaw(this.Name);
		}
	}

	bool IDroppableWithConstraint.CanBePicked(Empire empire, params object[] parameters)
	{
		if (empire == null)
		{
			return false;
		}
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
		// Scans the unlocked laws by name, and any match rejects the drop.
		for (int i = 0; i < departmentOfDomesticAffairs.Senate.UnlockedLaws.Count; i++)
		{
			LawDefinition lawDefinition = departmentOfDomesticAffairs.Senate.UnlockedLaws[i];
			if (lawDefinition.Name == this.Name)
			{
				return false;
			}
		}
		return true;
	}

	public override void ComputeToolTipContent(AgeTooltip tooltip, Empire empire)
	{
		if (this.GuiLaw != null)
		{
			tooltip.Class = "Law";
			tooltip.Content = this.guiLaw.Title;
			tooltip.Target = this.guiLaw;
			// The tooltip context is the empire's senate, not the empire itself.
			tooltip.Context = empire.GetSenat();
		}
		else
		{
			tooltip.Class = string.Empty;
			tooltip.Content = string.Empty;
			tooltip.Target = null;
			tooltip.Context = null;
		}
	}

	public override string ToString()
	{
		return string.Format("Droppable Law (Name: {0})", this.Name);
	}
}
