/*
 * Base for per-entity behaviours run by an AlterationController. Ignite binds the controller and
 * checks its owner. HandleEvent reacts to named events and says whether dispatch continues, Update
 * runs each tick, and Release unbinds.
 */
using System;
using System.Collections;
using Cyrotor;

public abstract class Alteration
{
	/// <summary>
	/// Pass lets the controller offer the event to the next alteration in its list; Stop ends
	/// dispatch there.
	/// </summary>
	public enum EventResponse
	{
		Pass,
		Stop
	}

	public AlterationController AlterationController { get; protected set; }

	/// <summary>
	/// Reads through the controller, so it throws NullReferenceException before Ignite or after
	/// Release.
	/// </summary>
	public IGalaxyEncounterEntity Entity
	{
		get
		{
			return this.AlterationController.Owner;
		}
	}

	protected Alteration()
	{
	}

	public virtual IEnumerator Ignite(AlterationController alterationController)
	{
		this.AlterationController = alterationController;
		if (this.Entity == null)
		{
			throw new global::Cyrotor.Diagnostics.Exception("The alteration couldn't find a valid IGalaxyEncounterEntity");
		}
		yield break;
	}

	public virtual void Release()
	{
		this.AlterationController = null;
	}

	public virtual void Update()
	{
	}

	public abstract Alteration.EventResponse HandleEvent(StaticString eventName, params object[] parameters);
}
