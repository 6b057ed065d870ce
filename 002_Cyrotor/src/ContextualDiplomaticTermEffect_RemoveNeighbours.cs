/*
 * Removes the choosing empire's outposts and exploited systems that are neighbours of, or close
 * to, a system of the other empire. GetAffectedSystems yields those systems lazily and is used by
 * both other methods. The description lists their names. ApplyEffect posts one server order per
 * system: for an exploited system it cancels the mothership's attach action, and for any other
 * system it decolonizes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;

public class ContextualDiplomaticTermEffect_RemoveNeighbours : ContextualDiplomaticTermEffect
{
	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		string arg;
		// Empires with motherships get a different title text. Affected system names follow in
		// parentheses, such as "Title (Alpha, Beta)"; the bare title is used when no system is
		// affected.
		if (empireWithChoice.HasMotherships)
		{
			arg = AgeLocalizer.Instance.LocalizeString(this.vampirilisEffectDescription);
		}
		else
		{
			arg = AgeLocalizer.Instance.LocalizeString(this.effectDescription);
		}
		StringBuilder stringBuilder = new StringBuilder();
		foreach (ColonizedStarSystem colonizedStarSystem in GetAffectedSystems(empireWithChoice, otherEmpire))
		{
			// A separator goes before every name except the first.
			var text = stringBuilder.Length;
			if (0 < text)
			{
				stringBuilder.Append(", ");
			}
			stringBuilder.Append(colonizedStarSystem.LocalizedName);
		}
		if (stringBuilder.Length > 0)
		{
			effectDescriptions.Add(string.Format("{0} ({1})", arg, stringBuilder));
		}
		else
		{
			effectDescriptions.Add(arg);
		}
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		// Orders are only posted through the server controller; without one this effect changes
		// nothing.
		if (empireWithChoice.PlayerControllers.Server == null)
		{
			return;
		}
		DepartmentOfTheInterior departmentOfTheInterior = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		DepartmentOfTheInterior otherInterior = otherEmpire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(otherInterior);
		foreach (ColonizedStarSystem colonizedStarSystem in GetAffectedSystems(empireWithChoice, otherEmpire))
		{
			// An exploited system is undone by cancelling its garrison's attach action, posted
			// under the index of the garrison's own empire.
			if (colonizedStarSystem is ExploitedStarSystem)
			{
				Mothership mothership = ((ExploitedStarSystem)colonizedStarSystem).Mothership;
				Game.AssertNotNull(mothership);
				Garrison garrison = mothership.Garrison;
				Game.AssertNotNull(garrison);
				DepartmentOfLabour garrisonLabour = garrison.Empire.GetAgency<DepartmentOfLabour>();
				Game.AssertNotNull(garrisonLabour);
				AttachMothershipFleetAction entityActionByEntityAndType = garrisonLabour.GetEntityActionByEntityAndType<AttachMothershipFleetAction>(garrison.GUID);
				Game.AssertNotNull(entityActionByEntityAndType);
				OrderCancelEntityAction order = new OrderCancelEntityAction(garrison.Empire.Index, entityActionByEntityAndType.Id, false);
				empireWithChoice.PlayerControllers.Server.PostOrder(order);
			}
			else
			{
				// The third argument is true only when the empire can neither buy outposts nor use
				// roots, and the fourth mirrors CanBuyOutposts. For example, CanBuyOutposts alone
				// gives (false, true), and neither ability gives (true, false).
				bool canBuyOutposts = departmentOfTheInterior != null && departmentOfTheInterior.CanBuyOutposts;
				bool canUseRoots = departmentOfTheInterior != null && departmentOfTheInterior.CanUseRoots();
				Order decolonizeOrder = new OrderDecolonize(empireWithChoice.Index, colonizedStarSystem.GUID, !canBuyOutposts && !canUseRoots, canBuyOutposts);
				empireWithChoice.PlayerControllers.Server.PostOrder(decolonizeOrder);
			}
		}
	}

	/// <summary>
	/// Walks the colonized systems from last to first and keeps only outposts or exploited systems.
	/// Each one is kept if any system among its node's neighbours and close systems belongs to the
	/// other empire; the scan stops at the first match. As an iterator, it reads the lists only
	/// when enumerated.
	/// </summary>
	public IEnumerable<ColonizedStarSystem> GetAffectedSystems(Empire empireWithChoice, Empire otherEmpire)
	{
		DepartmentOfTheInterior systemsDepartmentOfTheInterior = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(systemsDepartmentOfTheInterior);
		IColonizedStarSystemRepositoryService systemRepository = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(systemRepository);
		for (var i = systemsDepartmentOfTheInterior.ColonizedStarSystems.Count - 1; 0 <= i; i--)
		{
			ColonizedStarSystem colonizedStarSystem = systemsDepartmentOfTheInterior.ColonizedStarSystems[i];
			if (colonizedStarSystem.State != StarSystemState.Outpost && !(colonizedStarSystem is ExploitedStarSystem))
			{
				continue;
			}
			bool isNeighbour = false;
			foreach (ColonizedStarSystem neighbour in systemRepository.GetNeighboursAndCloseSystems(colonizedStarSystem.Node))
			{
				if (neighbour.Empire == otherEmpire)
				{
					isNeighbour = true;
					break;
				}
			}
			if (!isNeighbour)
			{
				continue;
			}
			yield return colonizedStarSystem;
		}
	}

	/// <summary>
	/// Both are passed to LocalizeString; the second is chosen when the choosing empire has
	/// motherships.
	/// </summary>
	private StaticString effectDescription = "%ContextualDiplomacyRemoveNeighboursEffectTitle";

	private StaticString vampirilisEffectDescription = "%ContextualDiplomacyRemoveNeighboursVampirilisEffectTitle";
}
