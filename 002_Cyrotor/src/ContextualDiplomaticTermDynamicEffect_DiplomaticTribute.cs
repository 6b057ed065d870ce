/*
 * Demands from the choosing empire a share of its net per-turn resources over a set number of
 * turns. FillAvailableParameters computes, for each configured TributeDefinition, a total from the
 * empire's net income, the percentage and Duration scaled by game speed, then bundles the positive
 * totals into one DiplomaticTributeList parameter. GetLocalizedTitle lists each tribute's per-turn
 * amount and resource symbol, joined by a localized conjunction, followed by the turn count.
 * ApplyEffect hands each tribute to the tribute service. DiplomaticTributeList carries the
 * tributes through binary packing and element serialization.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

public class ContextualDiplomaticTermDynamicEffect_DiplomaticTribute : ContextualDiplomaticTermSubDynamicEffect
{
	/// <summary>
	/// Localized format whose {0} receives the joined tribute list and whose {1} receives the turn
	/// count.
	/// </summary>
	private StaticString effectDescription = "%ContextualDiplomacyTributeDynamicEffectTitle";

	/// <summary>
	/// Deserialized list of tribute definitions; FillAvailableParameters iterates it directly.
	/// </summary>
	[XmlElement("Tribute")]
	public ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.TributeDefinition[] Tributes { get; set; }

	/// <summary>
	/// Base length in turns, multiplied by the empire's game speed multiplier wherever it is used.
	/// </summary>
	[XmlAttribute]
	public int Duration { get; set; }

	public override bool CheckParameter(Empire empireWithChoice, Empire otherEmpire, object parameter)
	{
		// Only the parameter's type is checked; its tributes are not inspected.
		ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.DiplomaticTributeList diplomaticTributeList = parameter as ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.DiplomaticTributeList;
		if (diplomaticTributeList == null)
		{
			Game.LogError("Cannot execute a {0} without a TributeList as parameter", new object[]
			{
				base.GetType()
			});
			return false;
		}
		return true;
	}

	public override void FillAvailableParameters(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, List<object> parameters)
	{
		List<DiplomaticTribute> demandedTributes = new List<DiplomaticTribute>();
		DepartmentOfTheTreasury departmentOfTheTreasury = empireWithChoice.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		// Refreshes the empire before its game speed and net resource values are read below.
		empireWithChoice.Refresh(true);
		float gameSpeedMultiplier = empireWithChoice.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
		// Rounded up; for example, Duration 10 at multiplier 1.25 gives 12.5, so 13 turns.
		int turnCount = (int)Math.Ceiling((double)(this.Duration * gameSpeedMultiplier));
		IDiplomaticTributeService diplomaticTributeService = Services.GetService<IDiplomaticTributeService>();
		Game.AssertNotNull(diplomaticTributeService);
		for (int i = 0; i < this.Tributes.Length; i++)
		{
			ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.TributeDefinition tributeDefinition = this.Tributes[i];
			float netResource;
			// A resource whose net value cannot be read is logged and skipped, and the remaining
			// tributes still proceed.
			if (!departmentOfTheTreasury.TryGetNetResourceValue(empireWithChoice, tributeDefinition.ResourceName, out netResource, true))
			{
				Game.LogError("Could not retrieve {0} net on {1}", new object[]
				{
					tributeDefinition.ResourceName,
					empireWithChoice
				});
			}
			else
			{
				// The percentage is applied to net per-turn income; for example, net 40 at 25
				// percent gives 10 per turn, and over 15 turns gives 150. A negative net gives a
				// negative amount, which is clamped to 0 and dropped.
				float amountPerTurn = netResource / 100f * tributeDefinition.Percentage;
				float totalAmount = Math.Max(0f, amountPerTurn * turnCount);
				if (totalAmount > 0f)
				{
					// Each tribute stores the total amount and the turn count, and is tagged as a
					// demand from empireWithChoice toward otherEmpire.
					demandedTributes.Add(new DiplomaticTribute(empireWithChoice, otherEmpire, tributeDefinition.ResourceName, totalAmount, turnCount, DiplomaticTribute.Source.Demand));
				}
			}
		}
		// When no resource yields a positive total, no parameter is offered at all.
		if (demandedTributes.Count == 0)
		{
			return;
		}
		// All tributes go into a single parameter, so they are offered and applied together.
		parameters.Add(new ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.DiplomaticTributeList(demandedTributes));
	}

	public override void FillEffectDescriptions(Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter, List<string> effectDescriptions)
	{
		effectDescriptions.Add(this.GetLocalizedTitle(empireWithChoice, otherEmpire, parameter, context));
	}

	public override void ApplyEffect(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter)
	{
		ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.DiplomaticTributeList diplomaticTributeList = parameter as ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.DiplomaticTributeList;
		if (diplomaticTributeList == null)
		{
			Game.LogError("Cannot execute a {0} without a TributeList as parameter", new object[]
			{
				base.GetType()
			});
			return;
		}
		IDiplomaticTributeService diplomaticTributeService = Services.GetService<IDiplomaticTributeService>();
		Game.AssertNotNull(diplomaticTributeService);
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		for (int i = 0; i < diplomaticTributeList.Tributes.Count; i++)
		{
			DiplomaticTribute diplomaticTribute = diplomaticTributeList.Tributes[i];
			// Each tribute is given the current game before it is handed to the service.
			diplomaticTribute.LoadGame(game);
			diplomaticTributeService.StartNewDiplomaticTribute(diplomaticTribute);
		}
	}

	public override string GetLocalizedTitle(Empire empireWithChoice, Empire otherEmpire, object parameter, IGameEntity context)
	{
		ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.DiplomaticTributeList diplomaticTributeList = parameter as ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.DiplomaticTributeList;
		if (diplomaticTributeList == null)
		{
			Game.LogError("Cannot execute a {0} without a TributeList as parameter", new object[]
			{
				base.GetType()
			});
			return string.Empty;
		}
		string descriptionFormat = AgeLocalizer.Instance.LocalizeString(this.effectDescription, null);
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < diplomaticTributeList.Tributes.Count; i++)
		{
			// A localized conjunction is placed before every entry after the first, so three
			// tributes read as "X and Y and Z".
			if (i > 0)
			{
				stringBuilder.Append(" " + Gui.Localize("%QuestObjectiveCompositionAndTitle") + " ");
			}
			DiplomaticTribute diplomaticTribute = diplomaticTributeList.Tributes[i];
			diplomaticTribute.LoadGame(game);
			// The per-turn amount is shown with at most one decimal; for example, 7.46 is shown as
			// 7.5 and 7.0 as 7.
			stringBuilder.AppendFormat("{0} {1}", Gui.HighlightText(diplomaticTribute.ResourceAmountPerTurn.ToString("0.#")), Gui.GetSymbolString(diplomaticTribute.ResourceName, true, false));
		}
		float gameSpeedMultiplier = empireWithChoice.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
		// This uses the same rounding as FillAvailableParameters, so the shown turns match the
		// computed ones while Duration and game speed are unchanged.
		int turnCount = (int)Math.Ceiling((double)(this.Duration * gameSpeedMultiplier));
		return string.Format(descriptionFormat, stringBuilder.ToString(), Gui.HighlightText(turnCount.ToString()));
	}

	/// <summary>
	/// XML-facing tribute entry; the string attribute is mirrored into the StaticString
	/// ResourceName.
	/// </summary>
	public class TributeDefinition
	{
		[XmlAttribute("ResourceName")]
		public string XmlSerializableResourceName
		{
			get
			{
				return this.ResourceName;
			}
			set
			{
				this.ResourceName = value;
			}
		}

		[XmlIgnore]
		public StaticString ResourceName { get; private set; }

		/// <summary>
		/// Whole-number percent of net per-turn income, applied as net / 100 × Percentage.
		/// </summary>
		[XmlAttribute]
		public int Percentage { get; set; }
	}

	public class DiplomaticTributeList : ISerializable
	{
		private List<DiplomaticTribute> tributes;

		/// <summary>
		/// Read-only wrapper created on the first read of Tributes.
		/// </summary>
		private ReadOnlyCollection<DiplomaticTribute> readonlyTributes;

		public DiplomaticTributeList(List<DiplomaticTribute> tributes)
		{
			this.tributes = tributes;
		}

		public DiplomaticTributeList()
		{
		}

		public ReadOnlyCollection<DiplomaticTribute> Tributes
		{
			get
			{
				if (this.readonlyTributes == null)
				{
					// The wrapper views the list instance that exists at that moment; if Unpack or
					// SerializeElements later replaces the list, the cached wrapper still views
					// the old one.
					this.readonlyTributes = this.tributes.AsReadOnly();
				}
				return this.readonlyTributes;
			}
		}

		public override bool Equals(object obj)
		{
			// Returns true for any DiplomaticTributeList, whatever its contents.
			return obj is ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.DiplomaticTributeList;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public void Pack(BinaryWriter writer)
		{
			// Writes the count first and then each tribute; Unpack reads them back in the same
			// order.
			writer.Write(this.tributes.Count);
			for (int i = 0; i < this.tributes.Count; i++)
			{
				this.tributes[i].Pack(writer);
			}
		}

		public void Unpack(BinaryReader reader)
		{
			int tributeCount = reader.ReadInt32();
			this.tributes = new List<DiplomaticTribute>(tributeCount);
			Game game = Game.GetGame();
			Game.AssertNotNull(game);
			for (int i = 0; i < tributeCount; i++)
			{
				DiplomaticTribute diplomaticTribute = new DiplomaticTribute();
				diplomaticTribute.Unpack(reader);
				// Each unpacked tribute is given the current game, so unpacking needs a running
				// game.
				diplomaticTribute.LoadGame(game);
				this.tributes.Add(diplomaticTribute);
			}
		}

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			// The list is read or written under the element name "Tributes", depending on the
			// serializer's direction.
			this.tributes = serializer.SerializeElement<DiplomaticTribute>("Tributes", this.tributes);
		}
	}
}
