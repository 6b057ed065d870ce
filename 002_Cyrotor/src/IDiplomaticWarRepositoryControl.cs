/*
 * Control side of the war repository. It creates a war under a GUID from attacker and defender
 * empire descriptor lists. Wars are destroyed by GUID or by instance, with autoUnregister
 * defaulting to true. It also relays force-truce changes and has client end-turn and server
 * begin-turn steps.
 */
using System.Collections.Generic;

public interface IDiplomaticWarRepositoryControl
{
	WarInstance CreateWarInstance(GameEntityGUID guid, List<WarEmpireDescriptor> attackerEmpireDescriptors, List<WarEmpireDescriptor> defenderEmpireDescriptors);
	void DestroyWarInstance(GameEntityGUID guid, bool autoUnregister = true);
	void DestroyWarInstance(WarInstance warInstance, bool autoUnregister = true);
	void NotifyForceTruceStateChanged(ForceTruce forceTruce);
	void OnClientEndTurn();
	void OnServerBeginTurn();
}
