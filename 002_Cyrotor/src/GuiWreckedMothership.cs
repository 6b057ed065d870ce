/*
 * Wraps a wrecked mothership for GUI display as the target of a reclaim fleet action, adding a
 * tooltip class, a description, descriptor effects and a cost string. The constructors that take a
 * generic definition and context cast them to the reclaim types. The constructor that takes a
 * running action marks it ongoing, which swaps the description key and suppresses costs.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public class GuiWreckedMothership : GuiShip, IFinalCostsProvider, IDescriptorEffectProvider
{
	public GuiWreckedMothership(ReclaimMothershipFleetActionDefinition definition, Mothership mothership, GuiEmpire empireLooking)
		: base(mothership)
	{
		Definition = definition;
		this.empireLooking = empireLooking;
	}

	public GuiWreckedMothership(ReclaimMothershipFleetActionDefinition definition, EntityActionContext_WreckedMothership context, GuiEmpire empireLooking) : base(context.Mothership)
	{
		Definition = definition;
		this.empireLooking = empireLooking;
	}

	/// <summary>
	/// Casts with 'as', so a definition or context of another type is passed on as null.
	/// </summary>
	public GuiWreckedMothership(EntityActionDefinition definition, EntityActionContext context, GuiEmpire empireLooking) : this(definition as ReclaimMothershipFleetActionDefinition, context as EntityActionContext_WreckedMothership, empireLooking)
	{
	}

	public GuiWreckedMothership(ReclaimMothershipFleetAction action, GuiEmpire empireLooking) : this(action.Definition, action.Context, empireLooking)
	{
		onGoing = true;
	}

	public override string TooltipClass
	{
		get
		{
			// Empires that own motherships see the Vampirilis tooltip variant; a null viewer gets
			// the default class.
			if (empireLooking != null && empireLooking.Empire.HasMotherships)
			{
				return "WreckedMothershipVampirilis";
			}
			return "WreckedMothership";
		}
	}

	public ReclaimMothershipFleetActionDefinition Definition { get; private set; }

	public override string Description
	{
		get
		{
			Gui.AssertNotNull(Definition);
			// For ongoing actions, the description is looked up under the definition name prefixed
			// with OnGoing.
			if (onGoing)
			{
				return Gui.GetLocalizedDescription("OnGoing" + Definition.Name);
			}
			return Gui.GetLocalizedDescription(Definition.Name);
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			return TargetDefaultClass;
		}
	}

	private static SimulationDescriptor WreckedMothershipDescriptor
	{
		get
		{
			// The descriptor is looked up once and cached in a static field. If the database has
			// no entry, it stays null and is looked up again on the next read.
			if (wreckedMothershipDescriptor == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				SimulationDescriptor value;
				if (database.TryGetValue(WreckedMothershipDescriptorName, out value))
				{
					wreckedMothershipDescriptor = value;
				}
			}
			return wreckedMothershipDescriptor;
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// Yields exactly one descriptor, which is null when the lookup failed.
		yield return WreckedMothershipDescriptor;
	}

	public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		if (onGoing)
		{
			return string.Empty;
		}
		Gui.AssertNotNull(Definition);
		List<ICost> improvementCosts = new List<ICost>();
		if (Definition.Costs != null)
		{
			improvementCosts.AddRange(Definition.Costs);
		}
		if (Definition.ExtraCosts != null)
		{
			improvementCosts.AddRange(Definition.ExtraCosts);
		}
		string improvementCostsText = Gui.FormatCosts(improvementCosts.ToArray(), costResolutionContext, null);
		// Without a latest mothership design for the empire, only the action's own costs are
		// shown.
		ShipDesign latestMothershipShipDesign = Mothership.GetLatestMothershipShipDesign(costResolutionContext.Empire);
		if (latestMothershipShipDesign == null)
		{
			return improvementCostsText;
		}
		List<RetrofitCost> retrofitCosts = DepartmentOfTheTreasury.GetRetrofitCosts(costResolutionContext.Empire, base.Ship, latestMothershipShipDesign);
		string retrofitCostsText = Gui.FormatCosts(retrofitCosts.ToArray(), costResolutionContext, null);
		// The two parts are joined with " + " only when both are non-empty; otherwise whichever
		// exists is returned alone, or an empty string if neither does.
		if (!string.IsNullOrEmpty(improvementCostsText) && !string.IsNullOrEmpty(retrofitCostsText))
		{
			return improvementCostsText + " + " + retrofitCostsText;
		}
		return improvementCostsText + retrofitCostsText;
	}

	private static readonly StaticString WreckedMothershipDescriptorName = "FakeWreckedMothershipEffect";

	private static readonly StaticString TargetDefaultClass = "FakeWreckedMothershipEffect";

	private static SimulationDescriptor wreckedMothershipDescriptor;

	private bool onGoing;

	private GuiEmpire empireLooking;
}
