/*
 * Base for fleet actions that adds extra resource costs and tracks the owning empire's index.
 * ServerInitialize resolves each extra cost listed by the definition into a fixed value once.
 * ClientStart pays those stored values through the definition. Both binary and element
 * serialization carry the resolved list, so the amounts paid are the ones computed at
 * initialization. FleetEmpireIndex is taken from the fleet's empire at construction and set again
 * in Load, which rejects destroyed or empire-less fleets.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using Cyrotor.Xna.Simulation;

public abstract class FleetAction : EntityAction {
	public FleetAction(ulong entityActionID, FleetActionDefinition definition, Fleet fleet, EntityActionContext context)
		: base(entityActionID, definition, fleet, context)
	{
		// Cached so the empire can be addressed by index; Load sets it again after loading.
		this.FleetEmpireIndex = fleet.Empire.Index;
	}

	protected FleetAction()
		: base()
	{ }

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		this.computedExtraCosts = serializer.SerializeElement<FleetAction.ComputedExtraCost>("ExtraCosts", this.computedExtraCosts);
	}

	/// <summary>
	/// Global scale for fleet speeds and delays; GoToFleetAction divides delays by it only when it
	/// is positive.
	/// </summary>
	public static float FleetSpeedMultiplier
	{
		get
		{
			return global::Fleet.SpeedMultiplier;
		}
	}

	/// <summary>
	/// Default is false; GoToFleetAction overrides it to return true.
	/// </summary>
	public virtual bool TerminateOnInterception
	{
		get
		{
			return false;
		}
	}

	public int FleetEmpireIndex
	{
		get;
		private set;
	}

	public Fleet Fleet
	{
		get { return this.Initiator as Fleet; }
	}

	protected FleetActionDefinition FleetActionDefinition
	{
		get { return this.Definition as FleetActionDefinition; }
	}

	/// <summary>
	/// Binary layout after the base data is an int count, then for each cost its resource name,
	/// float value and location as an int. Deserialize reads in the same order, so the two must
	/// change together.
	/// </summary>
	public override void Serialize(System.IO.BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write(this.computedExtraCosts.Length);
		for (int i = 0; i < this.computedExtraCosts.Length; i++)
		{
			writer.Write(this.computedExtraCosts[i].ResourceName);
			writer.Write(this.computedExtraCosts[i].Value);
			writer.Write((int)this.computedExtraCosts[i].Location);
		}
	}

	public override void Deserialize(System.IO.BinaryReader reader)
	{
		base.Deserialize(reader);
		int extraCostCount = reader.ReadInt32();
		this.computedExtraCosts = new FleetAction.ComputedExtraCost[extraCostCount];
		for (int i = 0; i < extraCostCount; i++)
		{
			string resourceName = reader.ReadString();
			float stockValue = reader.ReadSingle();
			ExtraCostLocation location = (ExtraCostLocation)reader.ReadInt32();
			this.computedExtraCosts[i] = new FleetAction.ComputedExtraCost(resourceName, stockValue, location);
		}
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		// Costs are resolved here, once, with treasury bonuses applied, so ClientStart pays these
		// values rather than recomputing them. When the definition has no extra costs or the
		// initiator is not an ICostResolutionContext, the list is empty rather than null, so
		// Serialize can still write its length.
		FleetActionExtraCost[] extraCosts = this.FleetActionDefinition.ExtraCosts;
		ICostResolutionContext costResolutionContext = this.Initiator as ICostResolutionContext;
		if (extraCosts != null && costResolutionContext != null)
		{
			this.computedExtraCosts = new FleetAction.ComputedExtraCost[extraCosts.Length];
			for (int i = 0; i < extraCosts.Length; i++)
			{
				FleetActionExtraCost fleetActionExtraCost = extraCosts[i];
				float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, this.Definition, fleetActionExtraCost, null);
				this.computedExtraCosts[i] = new FleetAction.ComputedExtraCost(fleetActionExtraCost.ResourceName, productionCostWithBonus, fleetActionExtraCost.Location);
			}
		}
		else
		{
			this.computedExtraCosts = new FleetAction.ComputedExtraCost[0];
		}
		return true;
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		Game.AssertNotNull(this.Fleet);
		// A destroyed fleet, or one whose Empire is null, makes the load fail.
		if (this.Fleet.Destroyed || this.Fleet.Empire == null)
		{
			return false;
		}
		this.FleetEmpireIndex = this.Fleet.Empire.Index;
		return true;
	}

	protected override void ClientStart()
	{
		base.ClientStart();
		// Each stored cost is paid through the definition. The result of TryPayExtraCost is not
		// checked, so an unaffordable cost does not stop the action.
		if (this.computedExtraCosts != null)
		{
			for (int i = 0; i < this.computedExtraCosts.Length; i++)
			{
				this.FleetActionDefinition.TryPayExtraCost(this.Fleet, this.computedExtraCosts[i], null);
			}
		}
	}

	protected FleetAction.ComputedExtraCost[] computedExtraCosts;

	/// <summary>
	/// A cost whose value was fixed at initialization. As an ICost it ignores the interpreter
	/// context, has no flags and is never instant.
	/// </summary>
	public class ComputedExtraCost : EntityActionComputedCost, IActionExtraCost, ICost
	{
		public ComputedExtraCost(Cyrotor.StaticString resourceName, float stockValue, ExtraCostLocation location) 
			: base(resourceName, stockValue)
		{
			Location = location;
		}

		protected ComputedExtraCost()
			: base()
		{

		}

		public ExtraCostLocation Location { get; private set; }

		public StaticString[] Flags
		{
			get
			{
				return null;
			}
		}

		public bool Instant
		{
			get
			{
				return false;
			}
		}

		public bool InstantOnCompletion
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Copies all three fields into a new instance.
		/// </summary>
		public ICost Clone()
		{
			return new FleetAction.ComputedExtraCost(this.ResourceName, this.Value, this.Location);
		}

		public float GetValue(InterpreterContext context)
		{
			return this.Value;
		}

		public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
			base.SerializeElements(serializer, versionProvider);

			// Location is added after the ResourceName and Value elements written by the base
			// class.
			Location = serializer.SerializeElement<ExtraCostLocation>("Location", Location);
		}
	}
}
