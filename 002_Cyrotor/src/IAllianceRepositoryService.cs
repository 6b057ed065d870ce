/*
 * Contract for the registry of alliances: lookup by GUID or by member empire, creation and
 * destruction, refresh, locking per diplomatic contract, and handing out and releasing GUI
 * elements. It extends IRepositoryService of Alliance and IEnumerable of Alliance, so implementers
 * also support foreach over every alliance. Collection changes are reported through the standard
 * CollectionChangeEventHandler.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
public interface IAllianceRepositoryService : IService, IRepositoryService<Alliance>, IEnumerable<Alliance>, IEnumerable
{
	event CollectionChangeEventHandler OnAllianceCollectionChange;

	int AllianceCount { get; }

	bool CanCreateAlliance { get; }

	int MaxEmpiresPerAlliance { get; }

	/// <summary>
	/// Try pattern: success is the bool result and the alliance comes back through the out
	/// argument.
	/// </summary>
	bool TryGetAlliance(GameEntityGUID guid, out Alliance alliance);

	Alliance GetAlliance(GameEntityGUID guid);

	Alliance FindAllianceOf(Empire empire);

	/// <summary>
	/// isTeam defaults to false and autoRegister to true, so a call with only a GUID and a GUI
	/// element passes autoRegister as true.
	/// </summary>
	Alliance CreateAlliance(GameEntityGUID guid, AllianceGuiElement allianceGuiElement, bool isTeam = false, bool autoRegister = true);

	/// <summary>
	/// Destruction has two overloads, by instance or by GUID, and autoUnregister defaults to true
	/// in both.
	/// </summary>
	void DestroyAlliance(Alliance alliance, bool autoUnregister = true);

	void DestroyAlliance(GameEntityGUID guid, bool autoUnregister = true);

	void RefreshAlliance(Alliance alliance);

	/// <summary>
	/// Taking a lock, releasing it and querying it are all keyed by the same DiplomaticContract
	/// argument.
	/// </summary>
	void GetLockOnAlliances(DiplomaticContract diplomaticContract);

	void ReleaseLockOnAlliances(DiplomaticContract diplomaticContract);

	bool IsAllianceLocked(DiplomaticContract diplomaticContract);

	/// <summary>
	/// The getter returns a StaticString, while the release method takes an AllianceGuiElement.
	/// </summary>
	StaticString GetAllianceGuiElement();

	void ReleaseAllianceGuiElement(AllianceGuiElement allianceGuiElement);
}
