/*
 * Wraps marketplace tradables for the purchase interface. GuiBuyable holds the tradable, a weak
 * reference to the trading service and a price history. The hero, resource and ship subclasses
 * pass display data on to their own wrappers and supply the buyout value that pricing starts from.
 * GuiBuyableSection groups the wrappers of one category section. It rebuilds them from the
 * category in RefreshGuiTradables and uses IsValid to decide whether the empire may use the
 * section.
 */
using System;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

using UnityEngine;

/// <summary>
/// Base for anything the player can buy; prices are always requested from the trading service as
/// buyouts for the player empire.
/// </summary>
public abstract class GuiBuyable : GuiWrapper, IGuiTradable
{
	/// <summary>
	/// Held as a weak reference, so both price getters check the reference and its target before
	/// using it.
	/// </summary>
	protected Cyrotor.WeakReference<ITradingManagementService> tradingManagementService;

	public GuiBuyable(Tradable tradable) : base(tradable.Name)
	{
		this.Tradable = tradable;
		Gui.AssertNotNull(this.Tradable);

		this.tradingManagementService = Services.GetServiceWeakRef<ITradingManagementService>();

		// The history is a copy of the tradable's snapshots plus one snapshot for the current turn
		// taken here. It is therefore one entry longer than the tradable's own history, and it
		// does not pick up later changes.
		this.History = new System.Collections.Generic.List<TradableSnapshot>();
		foreach (TradableSnapshot snapshot in this.Tradable.History)
			this.History.Add(snapshot);
		this.History.Add(new TradableSnapshot(this.Tradable, Gui.Game.Turn));
	}

	public Tradable Tradable { get; private set; }

	public virtual int Quantity
	{
		get
		{
			Gui.AssertNotNull(this.Tradable);
			return this.Tradable.Quantity;
		}
	}

	public float Demand
	{
		get
		{
			Gui.AssertNotNull(this.Tradable);
			return this.Tradable.Demand;
		}
	}

	public float UnitPrice
	{
		get
		{
			if (this.tradingManagementService == null || this.tradingManagementService.Target == null)
			{
				Gui.LogError("Trying to get get unit price for {0} but the trading management service is null.", this.Name);
				return 0f;
			}
			// The value of one unit is priced in empire money; without the service, the price is 0
			// and an error is logged.
			return this.tradingManagementService.Target.GetTradablePrice(TradableTransactionType.Buyout, DepartmentOfTheTreasury.Resources.EmpireMoney, Gui.PlayerEmpire, this.GetTradableValue(1));
		}
	}

	public float Tendancy
	{
		get
		{
			// The change since last turn; for example, a value of 12 against 10 last turn gives 2,
			// and a negative result means the value fell.
			return this.Tradable.Value - this.Tradable.ValueLastTurn;
		}
	}

	public override string Category
	{
		get
		{
			return "CategoryTradable";
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "Tradable";
		}

	}

	public virtual object TooltipTarget
	{
		get
		{
			return this.Tradable;
		}
	}

	public virtual bool ShowSmallIcon
	{
		get
		{
			return false;
		}
	}

	public virtual bool ShowInspectButton
	{
		get
		{
			return false;
		}
	}

	public List<TradableSnapshot> History { get; private set; }

	/// <summary>
	/// Follows the same path as UnitPrice, but for any quantity and currency; the subclass turns
	/// the quantity into a value before the service prices it.
	/// </summary>
	public float GetTotalPrice(int quantity, Cyrotor.StaticString currency)
	{
		if (this.tradingManagementService == null || this.tradingManagementService.Target == null)
		{
			Gui.LogError("Trying to get get unit price for {0} but the trading management service is null.", this.Name);
			return 0f;
		}
		return this.tradingManagementService.Target.GetTradablePrice(TradableTransactionType.Buyout, currency, Gui.PlayerEmpire, this.GetTradableValue(quantity));
	}

	/// <summary>
	/// Each subclass turns a quantity into the tradable's buyout value; both price getters go
	/// through this method.
	/// </summary>
	protected abstract float GetTradableValue(int quantity);
}

/// <summary>
/// Hero offer: the tradable must be a TradableHero that carries a hero, and display data is
/// delegated to a GuiHero built once in the constructor.
/// </summary>
public class GuiBuyableHero : GuiBuyable
{
	public GuiBuyableHero(Tradable tradable) : base(tradable)
	{
		TradableHero tradableHero = tradable as TradableHero;
		Gui.AssertNotNull(tradableHero);
		Gui.AssertNotNull(tradableHero.Hero);

		this.GuiHero = new GuiHero(tradableHero.Hero);
		Gui.AssertNotNull(this.GuiHero);
	}

	public GuiHero GuiHero { get; private set; }
	/// <summary>
	/// A hero is sold as a single item, whatever quantity the tradable reports.
	/// </summary>
	public override int Quantity { get { return 1; } }
	public float Level { get { return this.GuiHero.Level; } }
	public GuiHeroProperty Affinity { get { return this.GuiHero.HeroAffinity; } }
	public GuiHeroProperty Class { get { return this.GuiHero.HeroClass; } }
	/// <summary>
	/// A new GuiShip wrapper is built on every read.
	/// </summary>
	public GuiShip Ship { get { return new GuiShip(this.GuiHero.Ship); } }
	public GuiPolitics Politics { get { return this.GuiHero.HeroPolitics; } }

	/// <summary>
	/// Each mastery reads as current level over maximum level, for example "2/5".
	/// </summary>
	public string MasteryWit { get { return string.Format("{0}/{1}", this.GuiHero.GetMasteryLevel(SimulationProperties.Hero.HeroMasteryWit), this.GuiHero.GetMaximumMasteryLevel(SimulationProperties.Hero.HeroMasteryWit)); } }
	public string MasteryLabour { get { return string.Format("{0}/{1}", this.GuiHero.GetMasteryLevel(SimulationProperties.Hero.HeroMasteryLabour), this.GuiHero.GetMaximumMasteryLevel(SimulationProperties.Hero.HeroMasteryLabour)); } }
	public string MasteryCommand { get { return string.Format("{0}/{1}", this.GuiHero.GetMasteryLevel(SimulationProperties.Hero.HeroMasteryCommand), this.GuiHero.GetMaximumMasteryLevel(SimulationProperties.Hero.HeroMasteryCommand)); } }
	public string MasteryCuriosity { get { return string.Format("{0}/{1}", this.GuiHero.GetMasteryLevel(SimulationProperties.Hero.HeroMasteryCuriosity), this.GuiHero.GetMaximumMasteryLevel(SimulationProperties.Hero.HeroMasteryCuriosity)); } }

	public override string Title { get { return this.GuiHero.Title; } }
	public override string Category { get { return this.GuiHero.Category; } }
	public override Color Color { get { return this.GuiHero.Color; } }
	public override string TooltipClass { get { return this.GuiHero.TooltipClass; } }
	public override object TooltipTarget { get { return this.GuiHero; } }
	public override bool ShowInspectButton { get { return true; } }

	public override Texture2D GetImage(Cyrotor.StaticString size)
	{
		return this.GuiHero.GetImage(size);
	}

	protected override float GetTradableValue(int quantity)
	{
		return this.Tradable.GetValue(TradableTransactionType.Buyout, quantity);
	}
}

/// <summary>
/// Resource offer: display data comes from the GuiResource found by resource name, and the color
/// depends on the player empire.
/// </summary>
public class GuiBuyableResource : GuiBuyable
{
	public GuiBuyableResource(Tradable tradable) : base(tradable)
	{
		TradableResource tradableResource = tradable as TradableResource;
		Gui.AssertNotNull(tradableResource);
		Gui.Assert(!string.IsNullOrEmpty(tradableResource.ResourceName));

		this.GuiResource = Gui.GuiWrapperProviderService.GetGuiResource(tradableResource.ResourceName);
		Gui.AssertNotNull(this.GuiResource);
	}

	public GuiResource GuiResource { get; private set; }

	public override string Title { get { return this.GuiResource.Title; } }
	public override string Category { get { return this.GuiResource.Category; } }
	public override Color Color { get { return this.GuiResource.GetColor(Gui.PlayerEmpire); } }
	public override string TooltipClass { get { return this.GuiResource.TooltipClass; } }
	public override object TooltipTarget { get { return this.GuiResource; } }
	public override bool ShowSmallIcon { get { return true; } }

	public override Texture2D GetImage(Cyrotor.StaticString size)
	{
		return this.GuiResource.GetImage(size);
	}

	protected override float GetTradableValue(int quantity)
	{
		return this.Tradable.GetValue(TradableTransactionType.Buyout, quantity);
	}
}

/// <summary>
/// Groups the offers of one named section of a tradable category; the section's GUI element must be
/// a TradableSectionGuiElement.
/// </summary>
public class GuiBuyableSection : GuiWrapper, IGuiTradableSection
{
	public GuiBuyableSection(TradableCategory tradableCategory, Cyrotor.StaticString sectionName) : base(sectionName)
	{
		this.TradableCategory = tradableCategory;
		Gui.AssertNotNull(this.TradableCategory);

		// The cast gives null when the wrapped element is of another type, and the assertion then
		// reports it.
		this.TradableSectionGuiElement = this.guiElement as TradableSectionGuiElement;
		Gui.AssertNotNull(this.TradableSectionGuiElement);

		this.GuiTradables = new List<IGuiTradable>();
	}

	public TradableSectionGuiElement TradableSectionGuiElement { get; set; }
	public TradableCategory TradableCategory { get; set; }
	public List<IGuiTradable> GuiTradables { get; set; }

	public override string Category
	{
		get
		{
			return "CategoryTradableCategory";
		}
	}

	/// <summary>
	/// The hero section is refused first while the academy is undiscovered: AcademyNotDiscovered is
	/// added and the prerequisite check is skipped. Every section must then pass its category
	/// definition's prerequisites, with any failures written to failureInfos.
	/// </summary>
	public bool IsValid(Empire empire, List<FailureInfo> failureInfos)
	{
		if (this.Name == MarketplacePanel.TradableCategoryNames.TradableCategoryHero)
		{
			DepartmentOfEducation departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
			Gui.AssertNotNull(departmentOfEducation);
			Gui.AssertNotNull(departmentOfEducation.Academy);
			if (!departmentOfEducation.Academy.HasBeenDiscovered)
			{
				FailureInfo.Add(FailureFlags.AcademyNotDiscovered, failureInfos);
				return false;
			}
		}
		Cyrotor.Unity.Framework.PrerequisiteContext prerequisiteContext = new Cyrotor.Unity.Framework.PrerequisiteContext(empire.SimulationObject);
		// The empire's simulation object is registered under the interpreter's context name, so
		// the prerequisites are evaluated against this empire.
		prerequisiteContext.InterpreterContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, empire.SimulationObject);
		if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, this.TradableCategory.Definition, this.TradableCategory.Definition, failureInfos, new string[0]))
		{
			return false;
		}

		return true;
	}

	public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
	{
		// The count comes from the list built by the last RefreshGuiTradables; for example, the
		// symbol, then the title, then "(3)".
		return string.Format("{0} {1} ({2})", Gui.GetSymbolString(this.TradableSectionGuiElement), this.Title, this.GuiTradables.Count);
	}

	/// <summary>
	/// Rebuilds from scratch: the list is cleared, then each tradable in this section gets a
	/// wrapper for its concrete kind. Tradables of any other kind are logged and left out, so the
	/// count can be lower than the number of tradables in the section.
	/// </summary>
	public void RefreshGuiTradables()
	{
		this.GuiTradables.Clear();
		foreach (Tradable tradable in this.TradableCategory.GetTradablesBySection(this.Name))
		{
			if (tradable is TradableResource)
			{
				this.GuiTradables.Add(new GuiBuyableResource(tradable));
			}
			else if (tradable is TradableShip)
			{
				this.GuiTradables.Add(new GuiBuyableShip(tradable));
			}
			else if (tradable is TradableHero)
			{
				this.GuiTradables.Add(new GuiBuyableHero(tradable));
			}
			else
			{
				Gui.LogWarning("Trying to register a tradable that isn't a resource, ship or hero.");
			}
		}
	}
}

/// <summary>
/// Ship offer: sold as one unit, with combat, movement and manpower figures read from the ship's
/// simulation properties. The remaining display data is forwarded to a GuiShip built once in the
/// constructor.
/// </summary>
public class GuiBuyableShip : GuiBuyable
{
	public GuiBuyableShip(Tradable tradable) : base(tradable)
	{
		TradableShip tradableShip = tradable as TradableShip;
		Gui.AssertNotNull(tradableShip);
		Gui.AssertNotNull(tradableShip.Ship);

		this.GuiShip = new GuiShip(tradableShip.Ship);
		Gui.AssertNotNull(this.GuiShip);
	}

	public override int Quantity { get { return 1; } }
	public GuiShip GuiShip { get; private set; }
	public string Role { get { return this.GuiShip.Role; } }
	public string Size { get { return this.GuiShip.Size; } }
	public float OffensiveMilitaryPower { get { return this.GuiShip.Ship.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower); } }
	public float DefensiveMilitaryPower { get { return this.GuiShip.Ship.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower); } }
	public float Health { get { return this.GuiShip.MaximumHealth; } }
	public float Movement
	{
		get { return this.GuiShip.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumMovement); }
	}
	public float CommandPoints { get { return this.GuiShip.CommandPoints; } }
	public float Manpower { get { return this.GuiShip.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower); } }

	public override string Title { get { return this.GuiShip.Title; } }
	public override string Category { get { return this.GuiShip.Category; } }
	public override Color Color { get { return this.GuiShip.Color; } }
	public override string TooltipClass { get { return this.GuiShip.TooltipClass; } }
	public override object TooltipTarget { get { return this.GuiShip; } }
	public override bool ShowInspectButton { get { return true; } }

	public override Texture2D GetImage(Cyrotor.StaticString size)
	{
		return this.GuiShip.GetImage(size);
	}

	protected override float GetTradableValue(int quantity)
	{
		return this.Tradable.GetValue(TradableTransactionType.Buyout, quantity);
	}
}
