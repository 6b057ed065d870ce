/*
 * Wraps a time bubble for the GUI as either a live TimeBubble instance or only its definition, and
 * serves upkeep, duration, location, owner and descriptor data through the provider interfaces it
 * implements. Every value read from the live bubble falls back to a neutral result (null, 0, -1 or
 * empty) when only the definition is known. That lets one wrapper type serve both placed bubbles
 * and definitions shown before placement. Equality and hashing follow the wrapped instance and
 * definition, not the GUI name.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GuiTimeBubble : GuiWrapper, IDescriptorEffectProvider, IUpkeepProvider, ILocationProvider, IDurationProvider, IEmpireProvider
{
	/// <summary>
	/// Backing dictionary for IUpkeepProvider.UpkeepValues, created on first read and then reused,
	/// with its money entry overwritten on every read.
	/// </summary>
	private Dictionary<StaticString, float> upkeepValues;

	/// <summary>
	/// Chains to the definition constructor first, so the base binding and Definition are set
	/// before TimeBubble is assigned.
	/// </summary>
	public GuiTimeBubble(TimeBubble timeBubble) : this(timeBubble.Definition)
	{
		this.TimeBubble = timeBubble;
	}

	public GuiTimeBubble(TimeBubbleDefinition definition) : base(definition.Name)
	{
		this.Definition = definition;
	}

	public override string TooltipClass
	{
		get
		{
			return "TimeBubble";
		}
	}

	public TimeBubble TimeBubble { get; private set; }

	public TimeBubbleDefinition Definition { get; private set; }

	public Empire Empire
	{
		get
		{
			return this.TimeBubble != null ? this.TimeBubble.Empire : null;
		}
	}

	public bool IsActive
	{
		get
		{
			return this.TimeBubble != null;
		}
	}

	public float Upkeep
	{
		get
		{
			if (this.TimeBubble != null)
			{
				return this.TimeBubble.GetPropertyValue(SimulationProperties.TimeBubble.EmpireTimeBubblesMoneyUpkeep);
			}
			return 0f;
		}
	}

	public float UpkeepNextTurn
	{
		get
		{
			if (this.TimeBubble != null)
			{
				// Next-turn upkeep is the current upkeep scaled by the bubble's multiplier
				// property; for example, upkeep 10 with a multiplier of 1.5 gives 15.
				return this.Upkeep * this.TimeBubble.GetPropertyValue(global::TimeBubble.UpkeepMultiplierPropertyName);
			}
			return 0f;
		}
	}

  public StaticString DefaultClass {
      get {
          return "ClassStarSystem";
      }
  }

  public int RemainingTurns {
      get {
          // -1 tells callers that there is no live bubble, so no count is running.
          return this.TimeBubble != null ? this.TimeBubble.TurnRemaining : -1;
      }
  }

  public int DurationTurns {
      get {
          IGameService gameService = Services.GetService<IGameService>();
          // The speed multiplier is taken from the first non-eliminated major empire, so First
          // needs at least one such empire to exist.
          float eitherSpeedMultiplier = (gameService.Game as global::Game).EnumerableNonEliminatedMajorEmpires.First<MajorEmpire>().GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
          // Scales the definition's base duration by game speed; for example, a duration of 10
          // with a multiplier of 2 gives 20 turns.
          return Mathf.RoundToInt(this.Definition.Duration * eitherSpeedMultiplier);
      }
  }

  public StaticString DurationLocalizationKey {
      get {
          return PanelFeatureDuration.DurationLocalization;
      }
  }

  public StaticString RemainingTurnsLocalizationKey {
      get {
          return PanelFeatureDuration.RemainingTurnsLocalization;
      }
  }

	string IUpkeepProvider.Upkeep
	{
		get
		{
			return this.Upkeep.ToString(0, false, false) + " [upkeepColored]";
		}
	}

	float IUpkeepProvider.UpkeepTotalValue
	{
		get
		{
			return this.Upkeep;
		}
	}

	Dictionary<StaticString, float> IUpkeepProvider.UpkeepValues
	{
		get
		{
			if (this.upkeepValues == null)
			{
				this.upkeepValues = new Dictionary<StaticString, float>();
			}

			// Refreshed on every read so the entry tracks the current upkeep; a caller holding the
			// returned dictionary sees the same instance change on later reads.
			this.upkeepValues[DepartmentOfTheTreasury.Resources.EmpireMoney] = this.Upkeep;

			return this.upkeepValues;
		}
	}

	string ILocationProvider.LocalizedName
	{
		get
		{
			if (this.TimeBubble != null)
			{
				return this.TimeBubble.GameNode.LocalizedName;
			}
			return string.Empty;
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.Definition.Descriptors;
	}

	/// <summary>
	/// Hashes the live instance when there is one and otherwise the definition. Equal wrappers
	/// share both, so they hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		if (this.TimeBubble != null)
		{
			return this.TimeBubble.GetHashCode();
		}

		return this.Definition.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		GuiTimeBubble guiTimeBubble = obj as GuiTimeBubble;

		if (guiTimeBubble != null)
		{
			// Both the instance and the definition must match; two definition-only wrappers are
			// equal when their definitions compare equal.
			return this.TimeBubble == guiTimeBubble.TimeBubble && this.Definition == guiTimeBubble.Definition;
		}

		return false;
	}
}
