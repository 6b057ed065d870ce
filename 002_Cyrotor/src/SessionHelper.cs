using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

/// <summary>
/// Provides some basic functions to a host or a client that has successfully joined an MP lobby
/// </summary>
public static class SessionHelper 
{
	/// <summary>
	/// <para>
	/// Check server side related function <see cref="Cyrotor.Unity.Session.SessionServerSimulation.ProcessLobbyCommand" />
	/// </para>
	/// 
	/// Server side, the removeProhibitedLines has to return false to ensure that this chat message is processed by <see cref="SessionServerSimulation"/>
	/// </summary>
	public static void RequestJoinSlot(Session session, int slotIndex)
	{
		string message = string.Format("q:/join/{0}", slotIndex);
		session.SendLobbyChatMessage(message);
	}

	/// <summary>
	/// <para>
	/// Check server side related function <see cref="Cyrotor.Unity.Session.SessionServerSimulation.ProcessLobbyCommand" />
	/// </para>
	/// 
	/// Server side, the removeProhibitedLines has to return false to ensure that this chat message is processed by <see cref="SessionServerSimulation"/>
	/// </summary>
	public static void RequestChangeName(Session session, int slotIndex, ref string name)
	{
		string message = string.Format("q:/name/{0}/{1}", slotIndex, name);
		session.SendLobbyChatMessage(message);
	}

	/// <summary>
	/// <para>
	/// Check server side related function <see cref="Cyrotor.Unity.Session.SessionServerSimulation.ProcessLobbyCommand" />
	/// </para>
	/// 
	/// Server side, the removeProhibitedLines has to return false to ensure that this chat message is processed by <see cref="SessionServerSimulation"/>
	/// </summary>
	public static void RequestChangeFaction(Session session, int slotIndex, MajorFaction faction)
	{
		if (faction.IsCustom)
		{
			// For a custom faction, the encoded faction, its description and its population are
			// sent before the /faction command that names it.
			string custFactMsg = string.Format("q:/customfaction/{0}/{1}", 
												slotIndex, Faction.Encode(faction));
			session.SendLobbyChatMessage(custFactMsg);

			string custFactDescMsg = string.Format("q:/customfactiondesc/{0}/{1}",
												slotIndex, faction.LocalizedDescription);
			session.SendLobbyChatMessage(custFactDescMsg);

			string custPopMsg = string.Format("q:/custompop/{0}/{1}", 
											  slotIndex,
											  PopulationDefinition.Encode(faction.FindMajorPopulation()));
			session.SendLobbyChatMessage(custPopMsg);
		}

		string message = string.Format("q:/faction/{0}/{1}", slotIndex, faction.Name);
		session.SendLobbyChatMessage(message);
	}

	/// <summary>
	/// <para>
	/// Check server side related function <see cref="Cyrotor.Unity.Session.SessionServerSimulation.ProcessLobbyCommand" />
	/// </para>
	/// 
	/// Server side, the removeProhibitedLines has to return false to ensure that this chat message is processed by <see cref="SessionServerSimulation"/>
	/// </summary>
	public static void RequestLockSlot(Session session, int slotIndex, bool lockState)
	{
		// A bool formats as "True" or "False", so the command reads for example "q:/lock/2/True".
		string message = string.Format("q:/lock/{0}/{1}", slotIndex, lockState);
		session.SendLobbyChatMessage(message);
	}

	/// <summary>
	/// <para>
	/// Check server side related function <see cref="Cyrotor.Unity.Session.SessionServerSimulation.ProcessLobbyCommand" />
	/// </para>
	/// 
	/// Server side, the removeProhibitedLines has to return false to ensure that this chat message is processed by <see cref="SessionServerSimulation"/>
	/// </summary>
	public static void RequestChangeColor(Session session, int slotIndex, int colorIndex)
	{
		string message = string.Format("q:/color/{0}/{1}", slotIndex, colorIndex);
		session.SendLobbyChatMessage(message);
	}

	public static void RequestChangeFactionShipsCustomSkin(Session session, int slotIndex, string factionCustomSkin)
	{
		string message = string.Format("q:/factionSkin/{0}/{1}", slotIndex, factionCustomSkin);
		session.SendLobbyChatMessage(message);
	}

	public static void RequestChangeHeroShipsCustomSkin(Session session, int slotIndex, string heroesCustomSkin)
	{
		string message = string.Format("q:/heroSkin/{0}/{1}", slotIndex, heroesCustomSkin);
		session.SendLobbyChatMessage(message);
	}

	/// <summary>
	/// Tells the server to kick the targeted player
	/// </summary>
	public static void KickUser(Session session, SteamID steamID, string reason)
	{
		// Kick commands use the "k:/" prefix and carry a SteamID instead of a slot index.
		string message = string.Format("k:/{0}/{1}", steamID, reason);
		session.SendLobbyChatMessage(message);
	}

	/// <summary>
	/// This method checks if the lobby slot has a copy of a faction that may need to be registered before
	/// proceeding to join the session
	/// </summary>
	/// <returns> 
	/// false if lobbySlot has no custom faction, or if registering its faction and population fails.
	/// Returns true in all other cases
	/// </returns>
	public static bool TryAddCustomFactionIfNeeded(LobbySlot lobbySlot, bool fullValidityCheck = true)
	{
		// A slot without a custom faction returns false, so callers cannot read false as failure
		// alone.
		if (!lobbySlot.HasCustomFaction) return false;

		return TryAddCustomFactionIfNeeded(lobbySlot.FactionName, lobbySlot.FactionDescription, lobbySlot.FactionLocalizedDescription, lobbySlot.PopulationDescription, fullValidityCheck);
	}

	/// <summary>
	/// Overload of <see cref="TryAddCustomFactionIfNeeded(LobbySlot, bool)"/>
	/// </summary>
	public static bool TryAddCustomFactionIfNeeded(StaticString factionName, string factionDescription, string factionLocDescription, string populationDescription, bool fullValidityCheck = true)
	{
		IPopulationsManagementService populationsManagementService = Services.GetService<IPopulationsManagementService>();
		// When this service exists the call returns true at once, without checking or registering
		// anything.
		if (populationsManagementService != null)
		{
			//PopulationManagementService is loaded, meaning that the lobby has already been joined before.
			//It's not the case with AdditionalFactions mechanism, since at this point of UI, the session hasn't played any BiomesTurn yet
			//Thus, the PopulationManagementService and TraitsManagementService are not yet created
			return true;
		}

		// Any null or empty name or description fails here, before any database is touched.
		if (StaticString.IsNullOrEmpty(factionName) || string.IsNullOrEmpty(factionDescription) || string.IsNullOrEmpty(populationDescription)) return false;

		//Let's check if the slot uses a copy of our own faction, perhaps outdated so let's update it
		IDatabase<MajorFaction> mjFactionDB = Databases.GetDatabase<MajorFaction>(true);
		MajorFaction existingFaction = null;
		PopulationDefinition existingPop = null;

		bool hasFaction = mjFactionDB.TryGetValue(factionName, out existingFaction);
		if (hasFaction)
		{
			existingPop = existingFaction.FindMajorPopulation();
			// A faction found without a major population is treated as not registered.
			hasFaction = existingPop != null;
		}

		// Only an editable faction that already has a major population skips registration. A
		// missing faction, one without a population, or a non-editable copy is re-registered from
		// the slot's strings.
		if (!hasFaction || !existingFaction.IsEditable)
		{
			//The faction is either not registered yet or is a non-editable copy, so let's register or update it now
			return TryAddCustomFaction(factionDescription, factionLocDescription, populationDescription, fullValidityCheck);
		}

		return true;
	}

	/// <summary>
	/// Adds or Updates faction and population and make sure all their properties are valid, reverting the registration otherwise
	/// </summary>
	/// <returns>True only if both the faction and the population are decoded, consistent and valid</returns>
	private static bool TryAddCustomFaction(string factionDesc, string factionLocalizedDesc, string populationDesc, bool fullValidityCheck)
	{
		//Faction needs a MajorAffinity to be valid, so we need population first

		IDatabase<Faction> fctDB = Databases.GetDatabase<Faction>(true);
		IDatabase<MajorFaction> mjFctDB = Databases.GetDatabase<MajorFaction>(true);
		IDatabase<PopulationDefinition> popDB = Databases.GetDatabase<PopulationDefinition>(true);

		// Both strings are decoded before any database change, so a decoding failure returns with
		// nothing registered.
		PopulationDefinition population = PopulationDefinition.Decode(populationDesc);
		MajorFaction faction = Faction.Decode<MajorFaction>(factionDesc, factionLocalizedDesc);
		// The faction is checked first, so when both strings are bad only the faction warning is
		// logged.
		if (faction == null)
		{
			Game.LogWarning("[CustomFaction] Following string is not an encoded faction:\n  - {0}", factionDesc);
			return false;
		}

		if (population == null)
		{
			Game.LogWarning("[CustomFaction] Following string is not an encoded population:\n  - {0}", populationDesc);
			return false;
		}

		//At this point we should have succed decoding both population and faction
		if ((StaticString)faction.MajorPopulationAffinity.Affinity != population.Name)
		{
			Game.LogWarning("[CustomFaction] Population {0} is not the MajorAffinity of {1}", population.LocalizedName, faction.LocalizedName);
			return false;
		}

		//Check for editable, to avoid any unintentional patch mod
		faction.IsEditable = false;

		//Updates (and remove from db list if this is the case of an update)
		MajorFaction currentMjFact = null;
		PopulationDefinition currentPop = null;

		// currentMjFact and currentPop are captured before the update so the rollback below has
		// the previous entries to put back.
		if (!mjFctDB.TryGetValue(faction.Name, out currentMjFact))
		{
			mjFctDB.Add(faction);
			fctDB.Add(faction);
		}
		else
		{
			// The faction is registered in both the MajorFaction and Faction databases, and every
			// add, touch or remove keeps the two in step.
			mjFctDB.Touch(faction);
			fctDB.Touch(faction);
		}

		if (!popDB.TryGetValue(population.Name, out currentPop))
		{
			popDB.Add(population);
		}
		else popDB.Touch(population);

		//Validity Checks
		int validityByre;
		int validityAphrodite;
		// Both checks count as passed when only the bool result holds and fullValidityCheck is
		// false; with a full check a negative out value also fails. validityByre is reused, which
		// works because validPopulation is computed before the faction call overwrites it.
		bool validPopulation = population.IsValidCustomPopulation(out validityByre) && (!fullValidityCheck || validityByre >= 0);
		bool validFaction = faction.IsValidCustomFaction(out validityByre, out validityAphrodite, true) && (!fullValidityCheck || (validityByre >= 0 && validityAphrodite >= 0));

		if (!validFaction || !validPopulation)
		{
			//Revert modification
			if (currentMjFact != null)
			{
				fctDB.Touch(currentMjFact);
				mjFctDB.Touch(currentMjFact);
			}
			else
			{
				fctDB.Remove(faction);
				mjFctDB.Remove(faction);
			}

			if (currentPop != null)
			{
				popDB.Touch(currentPop);
			}
			else
			{
				popDB.Remove(population);
			}

			Game.LogWarning("[CustomFaction] Faction {0} - Population {1} are only partially valid. ", faction.Name, population.Name);
			return false;
		}

		// The GUI lists are refreshed only after a successful registration. Without this service
		// the databases still change.
		IGuiWrapperProviderService guiWrapperProviderService = Services.GetService<IGuiWrapperProviderService>();
		if (guiWrapperProviderService != null)
		{
			guiWrapperProviderService.RefreshGuiPopulationDefinitions();
			guiWrapperProviderService.RefreshGuiFactions();
		}

		return true;
	}

}
