/*
 * Lists the hero unlock gauges of the inspected empire's education department as table rows.
 * BindInspectedEmpire sets the empire and then its DepartmentOfEducation. Each setter moves its
 * event subscription from the old object to the new one, so rebinding or unbinding leaves no
 * handler on the previous object. An empire refresh or a change to the active heroes collection
 * only sets Dirty. Refresh rebuilds the rows from the department, so a department must be bound
 * before the panel refreshes. Showing the panel refreshes it at once, and finishing the hide
 * unbinds every gauge row.
 */
using System.ComponentModel;
using Cyrotor.Unity.Gui;

public class HeroUnlockSidePanel : SidePanel
{
	public UnityEngine.Transform HeroUnlockGaugePrefab;

	public AgeTransform HeroUnlockGaugesTable;

	private DepartmentOfEducation departmentOfEducation;

	private Empire privateInspectedEmpire;

	public DepartmentOfEducation DepartmentOfEducation
	{
		get
		{
			return this.departmentOfEducation;
		}
		private set
		{
			// The handler is detached from the old department before the field is replaced, and
			// attached only when the new value is non-null.
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.ActiveHeroesCollectionChange -= this.DepartmentOfEducation_ActiveHeroesCollectionChange;
			}
			this.departmentOfEducation = value;
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.ActiveHeroesCollectionChange += this.DepartmentOfEducation_ActiveHeroesCollectionChange;
			}
		}
	}

	public Empire InspectedEmpire
	{
		get
		{
			return this.privateInspectedEmpire;
		}
		private set
		{
			if (this.privateInspectedEmpire != null)
			{
				this.privateInspectedEmpire.Refreshed -= this.Empire_Refreshed;
			}
			this.privateInspectedEmpire = value;
			if (this.privateInspectedEmpire != null)
			{
				this.privateInspectedEmpire.Refreshed += this.Empire_Refreshed;
			}
		}
	}

	public void BindInspectedEmpire(Empire empire)
	{
		this.InspectedEmpire = empire;
		// GetAgency is called on the empire just assigned, so a null empire cannot be bound here.
		this.DepartmentOfEducation = this.InspectedEmpire.GetAgency<DepartmentOfEducation>();
	}

	public void UnbindInspectedEmpire()
	{
		// The department is cleared before the empire. Both setters detach their handlers when
		// given null.
		this.DepartmentOfEducation = null;
		this.InspectedEmpire = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// One child is reserved per gauge from the prefab, and then each child is bound to the
		// gauge at the same index.
		this.HeroUnlockGaugesTable.ReserveChildren(this.DepartmentOfEducation.HeroUnlockGauges.Length, this.HeroUnlockGaugePrefab, "GaugeItem");
		this.HeroUnlockGaugesTable.RefreshChildrenIList(this.DepartmentOfEducation.HeroUnlockGauges, new AgeTransform.RefreshTableItem<HeroUnlockGauge>(this.BindGaugeItem));
		this.HeroUnlockGaugesTable.ArrangeChildren(false);
		this.ContentGroup.Height = this.HeroUnlockGaugesTable.Height;
		// The panel height is the content height plus both margins. For example, a margin of 10 at
		// top and bottom and a table of 200 gives 220.
		base.AgeTransform.Height = this.ContentGroup.PixelMarginTop + this.ContentGroup.Height + this.ContentGroup.PixelMarginBottom;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.RefreshNow();
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		HeroUnlockGaugeItem[] heroUnlockGaugeItems = this.HeroUnlockGaugesTable.GetComponentsInChildren<HeroUnlockGaugeItem>();
		if (heroUnlockGaugeItems != null)
		{
			int i = 0;
			int gaugeItemCount = heroUnlockGaugeItems.Length;
			while (i < gaugeItemCount)
			{
				// Each gauge row found under the table is unbound once the panel has finished
				// hiding.
				heroUnlockGaugeItems[i].Unbind();
				i++;
			}
		}
	}

	private void BindGaugeItem(AgeTransform tableItem, HeroUnlockGauge gauge, int index)
	{
		HeroUnlockGaugeItem heroUnlockGaugeItem = tableItem.GetComponentInChildren<HeroUnlockGaugeItem>();
		// A table item without a HeroUnlockGaugeItem component is skipped and left unbound.
		if (heroUnlockGaugeItem != null)
		{
			heroUnlockGaugeItem.Bind(gauge);
			heroUnlockGaugeItem.Refresh();
			// The separator is hidden only on the last row. With 3 gauges, rows 0 and 1 show it
			// and row 2 does not.
			heroUnlockGaugeItem.Separator.Visible = (index != this.DepartmentOfEducation.HeroUnlockGauges.Length - 1);
		}
	}

	private void DepartmentOfEducation_ActiveHeroesCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void Empire_Refreshed(object sender)
	{
		this.Dirty = true;
	}
}
