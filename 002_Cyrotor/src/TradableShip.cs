/*
 * Lists one ship for sale as a stack of quantity one, with the ship as the listing's child.
 * Allocation registers the ship with the entity repository and moves it into a new fleet of the
 * buying empire, created with the generated GUID at the context position. The ship is tagged with
 * the mercenary descriptor unless it already carries that tag, and the listing then releases its
 * reference. Dispose disposes the ship only while the listing still holds it.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;

public class TradableShip : Tradable
{
	public TradableShip(ulong uid, TradableShipDefinition tradableDefinition, Ship ship) : base(uid, 1, tradableDefinition)
	{
		this.Ship = ship;
		base.AddChild(ship);
	}

	protected TradableShip()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Ship = serializer.SerializeElement<Ship>("Ship", this.Ship);
	}

	public Ship Ship { get; private set; }

	public ulong ShipDesignGuid
	{
		get
		{
			// The ship design's GUID is read through the held ship, so this needs a ship that
			// hasn't been handed over.
			return (ulong)this.Ship.ShipDesign.GUID;
		}
	}

	public override void InitializeValue()
	{
		float tradableBaseValue = this.Definition.GetTradableBaseValue(this.Ship);
		this.BaseValue = tradableBaseValue;
		if (this.ValueLastTurn <= 0f)
		{
			this.ValueLastTurn = tradableBaseValue;
		}
		this.Refresh(false);
	}

	public override bool TryAllocateTo(Empire empire, int quantity, GameEntityGUID generatedGUID, NodePosition contextPosition)
	{
		DepartmentOfDefense departmentOfDefense;
		if ((departmentOfDefense = empire.GetAgency<DepartmentOfDefense>()) != null)
		{
			base.RemoveChild(this.Ship);
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(gameEntityRepositoryService);
			gameEntityRepositoryService.Register(this.Ship);
			Fleet fleet = departmentOfDefense.CreateFleet(generatedGUID, contextPosition, false, null);
			fleet.AddShip(this.Ship, false);
			// The descriptor is added only when the tag is absent, so a resold mercenary isn't
			// tagged twice.
			if (!this.Ship.GetTags().Contains(TradableShip.MercenaryShipTag))
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				Game.AssertNotNull(database);
				SimulationDescriptor descriptor;
				if (!database.TryGetValue(TradableShip.MercenaryShipTag, out descriptor))
				{
					Game.LogError("Could not retrieve SimulationDescriptor {0}", new object[]
					{
						TradableShip.MercenaryShipTag
					});
					// By this point the ship is already registered and placed in the new fleet,
					// yet the listing keeps its reference.
					return false;
				}
				this.Ship.AddDescriptor(descriptor, false);
			}
			// Clearing the reference keeps Dispose from disposing a ship that now belongs to a
			// fleet.
			this.Ship = null;
			return true;
		}
		// Without a defense agency the ship stays with the listing, so Dispose still disposes it.
		return false;
	}

	public override string GetReferenceName()
	{
		return this.Ship.ShipDesign.LocalizedName;
	}

	public override void Load()
	{
		base.Load();
		// The child link is restored because a deserialized listing comes through the protected
		// constructor, which adds none.
		base.AddChild(this.Ship);
		this.Ship.Load();
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		if (disposing && this.Ship != null)
		{
			this.Ship.Dispose();
			this.Ship = null;
		}
	}

	public readonly static StaticString MercenaryShipTag = new StaticString("MercenaryShip");
}
