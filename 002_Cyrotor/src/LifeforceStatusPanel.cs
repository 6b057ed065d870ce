/*
 * Shows the bound player empire's lifeforce stock against its maximum, its net lifeforce, and its
 * mothership count. Binding an empire subscribes the panel to that empire's Refreshed event and to
 * two resource events of its treasury agency. Each of those handlers only sets Dirty, and Refresh
 * then reads the values again from the empire's simulation properties. When the stock is at its
 * maximum, the net figure is replaced by a localized max label and the blink modifiers are set to
 * auto-trigger. In god mode, the click handlers post resource transfer orders.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class LifeforceStatusPanel : GuiPanel
{
	public AgePrimitiveImage LifeforceIcon;

	public AgePrimitiveLabel LifeforceValue;

	public AgeModifierSet LifeforceValueBlink;

	public AgeTooltip LifeforceTooltip;

	public AgePrimitiveLabel MothershipValue;

	private Empire playerEmpire;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	/// <summary>
	/// The setter moves the Refreshed subscription from the old empire to the new one, so a
	/// replaced empire stops dirtying the panel; assigning null only unsubscribes.
	/// </summary>
	public Empire PlayerEmpire
	{
		get
		{
			return this.playerEmpire;
		}
		private set
		{
			if (this.playerEmpire != null)
			{
				this.playerEmpire.Refreshed -= this.PlayerEmpire_Refreshed;
			}
			this.playerEmpire = value;
			if (this.playerEmpire != null)
			{
				this.playerEmpire.Refreshed += this.PlayerEmpire_Refreshed;
			}
		}
	}

	/// <summary>
	/// This uses the same swap pattern as PlayerEmpire, for both treasury events, so at most one
	/// treasury is ever subscribed.
	/// </summary>
	private DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return this.departmentOfTheTreasury;
		}
		set
		{
			if (this.departmentOfTheTreasury != null)
			{
				this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
				this.departmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
			this.departmentOfTheTreasury = value;
			if (this.departmentOfTheTreasury != null)
			{
				this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
				this.departmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
		}
	}

	public override void Load()
	{
		base.Load();
		this.LifeforceIcon.Image = Gui.GetTexture(SimulationProperties.Empire.NetEmpireLifeforce, Gui.ImageSize.Small, null);
		this.LifeforceIcon.TintColor = Gui.GetColor(SimulationProperties.Empire.NetEmpireLifeforce, false);
	}

	/// <summary>
	/// A null empire is treated the same as calling UnbindPlayerEmpire.
	/// </summary>
	public void BindPlayerEmpire(Empire playerEmpire)
	{
		if (playerEmpire != null)
		{
			this.PlayerEmpire = playerEmpire;
			this.DepartmentOfTheTreasury = playerEmpire.GetAgency<DepartmentOfTheTreasury>();
			return;
		}
		this.UnbindPlayerEmpire();
	}

	public void UnbindPlayerEmpire()
	{
		this.DepartmentOfTheTreasury = null;
		this.PlayerEmpire = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Marks the panel dirty so that Refresh reads current values each time the panel begins to
		// show.
		base.Dirty = true;
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (this.PlayerEmpire == null)
		{
			return;
		}
		float maximumLifeForceStock = this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireLifeforceStock);
		// The stock is clamped to the maximum. For example, a stock of 120 with a maximum of 100
		// becomes 100, and SetLifeForceText then takes its at-maximum branch.
		float lifeForceStock = Math.Min(this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireLifeforceStock), maximumLifeForceStock);
		float netLifeForce = this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.NetEmpireLifeforce);
		this.SetLifeForceText(maximumLifeForceStock, lifeForceStock, netLifeForce);
		this.MothershipValue.Text = this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.MothershipCount).ToString(0, false, false);
		// The tooltip describes NetEmpireLifeforce, evaluated against the bound empire's
		// simulation object.
		GuiSimulationProperty guiSimulationProperty = new GuiSimulationProperty(SimulationProperties.Empire.NetEmpireLifeforce);
		this.LifeforceTooltip.Class = guiSimulationProperty.TooltipClass;
		this.LifeforceTooltip.Target = guiSimulationProperty;
		this.LifeforceTooltip.Context = this.PlayerEmpire.SimulationObject;
	}

	/// <summary>
	/// Both branches use the same three-argument format. The third argument is the max label when
	/// the stock is at the maximum, and the net value otherwise.
	/// </summary>
	private void SetLifeForceText(float maximum, float stock, float net)
	{
		if (stock >= maximum)
		{
			string maxLabel = Gui.Localize("%Max");
			this.LifeforceValue.Text = Gui.Localize("%LifeforceStatusLifeforceStockFormat", new object[]
			{
				stock.ToString(0, false, false),
				maximum.ToString(0, false, false),
				maxLabel
			});
			this.AutoTriggerBlinkModifierSets(true);
			return;
		}
		this.LifeforceValue.Text = Gui.Localize("%LifeforceStatusLifeforceStockFormat", new object[]
		{
			stock.ToString(0, false, false),
			maximum.ToString(0, false, false),
			net.ToString(0, false, true)
		});
		this.AutoTriggerBlinkModifierSets(false);
		// Resets the opacity once blinking is switched off, so the label is not left at a value
		// the blink animation had set.
		this.LifeforceValue.AgeTransform.Alpha = 1f;
	}

	/// <summary>
	/// Sets AutoTrigger on every modifier item. A null or empty item array leaves nothing changed.
	/// </summary>
	private void AutoTriggerBlinkModifierSets(bool trigger)
	{
		if (this.LifeforceValueBlink.ModifierItems != null && this.LifeforceValueBlink.ModifierItems.Length > 0)
		{
			for (int i = 0; i < this.LifeforceValueBlink.ModifierItems.Length; i++)
			{
				this.LifeforceValueBlink.ModifierItems[i].AutoTrigger = trigger;
			}
		}
	}

	private void OnPlayerEmpireChanged(Empire inspectedEmpire)
	{
		this.BindPlayerEmpire(inspectedEmpire);
	}

	/// <summary>
	/// Only in god mode, this posts an order through the empire's client controller that transfers
	/// 100 lifeforce to the player empire.
	/// </summary>
	private void OnClickLifeforceCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			Order order = new OrderTransferResource(this.PlayerEmpire.Index, global::DepartmentOfTheTreasury.Resources.EmpireLifeforce, 100f);
			this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
		}
	}

	/// <summary>
	/// Same as the single click, but the amount transferred is 49900.
	/// </summary>
	private void OnDoubleClickLifeforceCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			Order order = new OrderTransferResource(this.PlayerEmpire.Index, global::DepartmentOfTheTreasury.Resources.EmpireLifeforce, 49900f);
			this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
		}
	}

	/// <summary>
	/// Same as the single click, but with a negative amount of -10.
	/// </summary>
	private void OnMiddleClickLifeforceCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			Order order = new OrderTransferResource(this.PlayerEmpire.Index, global::DepartmentOfTheTreasury.Resources.EmpireLifeforce, -10f);
			this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
		}
	}

	/// <summary>
	/// This handler and the two below only mark the panel dirty instead of refreshing it directly.
	/// </summary>
	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		base.Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
	{
		base.Dirty = true;
	}

	private void PlayerEmpire_Refreshed(object sender)
	{
		base.Dirty = true;
	}
}
