/*
 * Enumerable repository of player controllers that tracks one active controller, set through
 * SetActivePlayerController, and exposes an ActivePlayerControllerChange event.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IPlayerControllerRepositoryService : IService, IRepositoryService<PlayerController>, IEnumerable<PlayerController>, System.Collections.IEnumerable
{
	event EventHandler<ActivePlayerControllerChangeEventArgs> ActivePlayerControllerChange;

	PlayerController ActivePlayerController { get; }

	void SetActivePlayerController(PlayerController playerController);
}
