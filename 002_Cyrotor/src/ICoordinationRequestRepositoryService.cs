/*
 * Repository service for coordination requests, keyed by GameEntityGUID and enumerable over the
 * requests. Callers look requests up by GUID or by owning empire, optionally filtered by request
 * type. They can create, update and destroy requests. Listeners get a collection-change event and
 * a separate event tied to the show-request toggle flag. The service also exposes an alliance
 * repository service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface ICoordinationRequestRepositoryService : IService, IRepositoryService<CoordinationRequest>, IEnumerable<CoordinationRequest>, IEnumerable
{
	event CollectionChangeEventHandler OnCoordinationRequestCollectionChange;
	event EventHandler OnShowRequestToggleChange;
	int CoordinationRequestCount { get; }
	bool ShowRequestToggle { get; set; }
	IAllianceRepositoryService AllianceService { get; }
	bool TryGetCoordinationRequest(GameEntityGUID guid, out CoordinationRequest coordinationRequest);
	CoordinationRequest GetCoordinationRequest(GameEntityGUID guid);
	List<CoordinationRequest> GetCoordinationRequestsOf(Empire empire);
	List<CoordinationRequest> GetCoordinationRequestsOf(Empire empire, CoordinationRequest.CoordinationRequestType requestType);
	/// <summary>
	/// The message defaults to an empty string and autoRegister defaults to true, so a caller that
	/// passes neither gets those values.
	/// </summary>
	CoordinationRequest CreateCoordinationRequest(GameEntityGUID guid, Empire owner, CoordinationRequest.CoordinationRequestType requestType, GalaxyPosition galaxyPosition, string message = "", bool autoRegister = true);
	void UpdateCoordinationRequest(CoordinationRequest coordinationRequest, GalaxyPosition newGalaxyPosition, string newMessage);
	void DestroyCoordinationRequest(CoordinationRequest coordinationRequest);
	void DestroyCoordinationRequest(GameEntityGUID guid);
	void ClientDestroyRequestSurplus(Empire owner, CoordinationRequest.CoordinationRequestType typeToInstantiate, int maxNumberOfSameType);
	void SetRequestToggle(bool value);
}
