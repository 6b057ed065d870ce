/*
 * Presents an outpost action definition for one colonized star system, optionally bound to a
 * running action. Duration comes from the definition for the player's empire, and remaining turns
 * from the running action's end turn and the current turn. Failure reasons and costs are evaluated
 * against the stored system each time they are requested.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class GuiOutpostAction : GuiWrapper, IFinalCostsProvider, IDescriptorEffectProvider, IDurationProvider, IFailureInfosProvider
{
	public GuiOutpostAction(OutpostActionDefinition definition, ColonizedStarSystem system) : base(definition.Name)
	{
		this.Definition = definition;
		this.ColonizedStarSystem = system;
	}

	/// <summary>
	/// Chains to the definition constructor. The initiator becomes the system only if it is a
	/// ColonizedStarSystem; otherwise the system is null.
	/// </summary>
	public GuiOutpostAction(OutpostAction action) : this(action.OutpostActionDefinition, action.Initiator as ColonizedStarSystem)
	{
		this.Action = action;
	}

	public override string Category
	{
		get { return "CategoryOutpostAction"; }
	}

	public override string TooltipClass
	{
		get { return "OutpostAction"; }
	}

	public StaticString DefaultClass
	{
		get { return OutpostActionDefinition.ReadOnlyDefaultClass; }
	}

	public int DurationTurns
	{
		get { return Definition.GetDuration (Gui.PlayerEmpire); }
	}

	public StaticString DurationLocalizationKey
	{
		get { return PanelFeatureDuration.DurationLocalization; }
	}

	public StaticString RemainingTurnsLocalizationKey
	{
		get { return PanelFeatureDuration.RemainingTurnsLocalization; }
	}

	public int RemainingTurns
	{
		get
		{
			// Without a running action there is no end turn, so -1 is returned. With one, an
			// EndTurn of 12 on turn 9 gives 3.
			if (this.Action != null)
			{
				IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
				return this.Action.EndTurn - endTurnService.Turn;
			}
			return -1;
		}
	}

	public List<FailureInfo> FailureInfos
	{
		get
		{
			// A new list is filled on every read, so the result reflects the system's current
			// state.
			var failureInfos = new List<FailureInfo>();
			Definition.CanBeExecuted (ColonizedStarSystem, failureInfos);
			return failureInfos;
		}
	}

	protected OutpostActionDefinition Definition { get; set; }

	protected OutpostAction Action { get; set; }

	protected ColonizedStarSystem ColonizedStarSystem { get; set; }

	public virtual string GetFinalCostsString (ICostResolutionContext costResolutionContext)
	{
		// A context that is not a ColonizedStarSystem yields null here, and that null is what the
		// variable generation receives.
		ColonizedStarSystem colonizedStarSystem = costResolutionContext as ColonizedStarSystem;
		return Gui.FormatCosts(Definition, costResolutionContext, Definition.GenerateInterpreterVariablesForCostEvaluation(colonizedStarSystem));
	}

	public System.Collections.Generic.IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetDescriptors()
	{
		return Definition.GetDescriptors();
   }
}
