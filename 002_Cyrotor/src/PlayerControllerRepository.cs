/*
 * Holds the local player controllers in a growing array and tracks which one is active. Register
 * appends controllers one at a time, and they cannot be unregistered individually. Releasing
 * detaches every controller from its empire and clears both the array and the active controller.
 * SetActivePlayerController raises ActivePlayerControllerChange only when the active empire
 * actually changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class PlayerControllerRepository : GameAncillary, IPlayerControllerRepositoryService, IPlayerControllerRepositoryControl, IService, IRepositoryService<PlayerController>, IEnumerable<PlayerController>, IEnumerable
{
	public event EventHandler<ActivePlayerControllerChangeEventArgs> ActivePlayerControllerChange;

	public PlayerController ActivePlayerController { get; private set; }

	public PlayerController[] LocalPlayerControllers { get; private set; }

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IPlayerControllerRepositoryService>(this);
		yield break;
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IPlayerControllerRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	/// <summary>
	/// Returns null both before any registration and when no controller has that PlayerID; the
	/// first match wins.
	/// </summary>
	public PlayerController GetPlayerControllerById(StaticString id)
	{
		if (this.LocalPlayerControllers == null)
		{
			return null;
		}
		return Array.Find<PlayerController>(this.LocalPlayerControllers, (PlayerController match) => match.PlayerID == id);
	}

	/// <summary>
	/// The first call creates a one-element array. Later calls copy into a new array one slot
	/// longer. Duplicates are not checked.
	/// </summary>
	public void Register(PlayerController playerController)
	{
		if (this.LocalPlayerControllers == null)
		{
			this.LocalPlayerControllers = new PlayerController[]
			{
				playerController
			};
		}
		else
		{
			PlayerController[] localPlayerControllers = this.LocalPlayerControllers;
			Array.Resize<PlayerController>(ref localPlayerControllers, this.LocalPlayerControllers.Length + 1);
			localPlayerControllers[localPlayerControllers.Length - 1] = playerController;
			this.LocalPlayerControllers = localPlayerControllers;
		}
	}

	public void SetActivePlayerController(PlayerController playerController)
	{
		if (playerController == null)
		{
			throw new ArgumentNullException("playerController");
		}
		// Controllers are compared by empire index, not by reference. A different controller for
		// the same empire is ignored, the current one stays, and no event is raised.
		if (this.ActivePlayerController != null && playerController.Empire.Index == this.ActivePlayerController.Empire.Index)
		{
			return;
		}
		Diagnostics.Log("Changing the active player controller from '{0}' to '{1}'.", new object[]
		{
			(this.ActivePlayerController == null) ? "null" : this.ActivePlayerController.Empire.Name.ToString(),
			playerController.Empire.Name
		});
		this.ActivePlayerController = playerController;
		if (this.ActivePlayerControllerChange != null)
		{
			this.ActivePlayerControllerChange(this, new ActivePlayerControllerChangeEventArgs(playerController));
		}
	}

	/// <summary>
	/// Both enumerators need at least one prior Register call, because the array stays null until
	/// then.
	/// </summary>
	IEnumerator<PlayerController> IEnumerable<PlayerController>.GetEnumerator()
	{
		for (int index = 0; index < this.LocalPlayerControllers.Length; index++)
		{
			yield return this.LocalPlayerControllers[index];
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.LocalPlayerControllers.GetEnumerator();
	}

	void IRepositoryService<PlayerController>.Unregister(PlayerController instance)
	{
		// Single controllers cannot be removed; only Releasing clears the repository.
		throw new NotSupportedException();
	}

	protected override void Releasing()
	{
		base.Releasing();
		if (this.LocalPlayerControllers != null)
		{
			for (int index = 0; index < this.LocalPlayerControllers.Length; index++)
			{
				// Each controller's Empire link is cleared before the array is dropped.
				this.LocalPlayerControllers[index].Empire = null;
			}
		}
		this.LocalPlayerControllers = null;
		this.ActivePlayerController = null;
	}
}
