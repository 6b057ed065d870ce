/*
 * Service that tracks at most one selected and one highlighted GalaxySpaceShipTester and sets
 * their Selected and Highlighted flags; it registers itself with Services in Start and removes
 * itself in OnDestroy.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GalaxySpaceShipTesterManager : MonoBehaviour, IService
{
	private bool serviceRegistered;
	/// <summary>
	/// Weak references, so the manager does not keep a tester from being garbage collected; the
	/// getters return null once it has been.
	/// </summary>
	private WeakReference selectedSpaceShip = new WeakReference(null);
	private WeakReference highlightedSpaceShip = new WeakReference(null);
	public GalaxySpaceShipTester SelectedSpaceShip 
	{
		get
		{
			return (selectedSpaceShip.IsAlive) ? (selectedSpaceShip.Target as GalaxySpaceShipTester) : null;
		}
		set
		{
			// When the value changes the previous tester's flag is cleared; assigning the same
			// tester again only sets its flag to true, and assigning null leaves nothing selected.
			if (selectedSpaceShip.Target != value)
			{
				if (selectedSpaceShip.IsAlive)
				{
					GalaxySpaceShipTester nonDyingSpaceShip = selectedSpaceShip.Target as GalaxySpaceShipTester;
					if (nonDyingSpaceShip != null)
					{
						nonDyingSpaceShip.Selected = false;
					}
				}
			}
			selectedSpaceShip.Target = value;
			if (selectedSpaceShip.IsAlive)
			{
				GalaxySpaceShipTester nonDyingSpaceShip = selectedSpaceShip.Target as GalaxySpaceShipTester;
				if (nonDyingSpaceShip != null)
				{
					nonDyingSpaceShip.Selected = true;
				}
			}
		}
	}
	public GalaxySpaceShipTester HighlightedSpaceShip 
	{
		get
		{
			return (highlightedSpaceShip.IsAlive) ? (highlightedSpaceShip.Target as GalaxySpaceShipTester) : null;
		}
		set
		{
			if (highlightedSpaceShip.Target != value)
			{
				if (highlightedSpaceShip.IsAlive)
				{
					GalaxySpaceShipTester nonDyingSpaceShip = highlightedSpaceShip.Target as GalaxySpaceShipTester;
					if (nonDyingSpaceShip != null)
					{
						nonDyingSpaceShip.Highlighted = false;
					}
				}
			}
			highlightedSpaceShip.Target = value;
			if (highlightedSpaceShip.IsAlive)
			{
				GalaxySpaceShipTester nonDyingSpaceShip = highlightedSpaceShip.Target as GalaxySpaceShipTester;
				if (nonDyingSpaceShip != null)
				{
					nonDyingSpaceShip.Highlighted = true;
				}
			}
		}
	}
	#region Unity objects lifecycle
	protected virtual void Start()
	{
		// The flag keeps a second Start call from registering twice and lets OnDestroy remove only
		// what was added.
		if (!this.serviceRegistered)
		{
			Services.AddService<GalaxySpaceShipTesterManager>(this);
			this.serviceRegistered = true;
		}
	}
	protected virtual void OnDestroy()
	{
		if (this.serviceRegistered)
		{
			Services.RemoveService<GalaxySpaceShipTesterManager>();
			this.serviceRegistered = false;
		}
	}
	#endregion
}
