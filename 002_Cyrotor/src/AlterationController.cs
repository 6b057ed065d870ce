/*
 * Keeps an ordered list of alterations for one owner entity and fans calls out to them. Ignite
 * starts each alteration's Ignite in list order. Events are ignored until every Ignite has been
 * yielded; after that they go to the alterations in order until one answers Stop. Update forwards
 * to all of them, and Release releases each one and empties the list. Alterations added after
 * Ignite are never ignited, but they still receive events and updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class AlterationController
{
	/// <summary>
	/// Set only at the end of Ignite and never cleared, so after Release events are still accepted
	/// but reach an empty list.
	/// </summary>
	private bool isIgnited;

	private List<Alteration> alterations = new List<Alteration>();

	public GalaxyEncounterEntity Owner { get; private set; }

	/// <summary>
	/// Scale that alterations such as position damping apply to frame time. It is 0 until assigned,
	/// which makes their scaled step zero.
	/// </summary>
	public float DeltaTimeScaleFactor { get; set; }

	public AlterationController(GalaxyEncounterEntity owner)
	{
		this.Owner = owner;
	}

	public void AddAlteration(Alteration alteration)
	{
		this.alterations.Add(alteration);
	}

	public IEnumerator Ignite()
	{
		if (this.alterations != null)
		{
			int i = 0;
			while (i < this.alterations.Count)
			{
				// Each alteration's Ignite enumerator is yielded in turn, so alteration i starts
				// only after the caller has resumed past alteration i-1.
				yield return this.alterations[i].Ignite(this);
				i++;
			}
		}
		this.isIgnited = true;
		yield break;
	}

	public void HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (!this.isIgnited)
		{
			return;
		}
		for (int i = 0; i < this.alterations.Count; i++)
		{
			// The first Stop wins. For example, with Destruction before FX in the list,
			// DestructionComplete stops at Destruction and FX never sees it.
			if (this.alterations[i].HandleEvent(eventName, parameters) == Alteration.EventResponse.Stop)
			{
				break;
			}
		}
	}

	public void Release()
	{
		for (int i = 0; i < this.alterations.Count; i++)
		{
			this.alterations[i].Release();
		}
		this.alterations.Clear();
	}

	public void Update()
	{
		for (int i = 0; i < this.alterations.Count; i++)
		{
			this.alterations[i].Update();
		}
	}

	/// <summary>
	/// Alterations compare these keys with == in HandleEvent; the string value is what matters, not
	/// the field name.
	/// </summary>
	public static class Events
	{
		public static readonly StaticString Arrival = "BattleStart";

		public static readonly StaticString FXStart = "FXStart";

		public static readonly StaticString FXStop = "FXStop";

		public static readonly StaticString FXStopAll = "FXStopAll";

		public static readonly StaticString UpdateProperty = "UpdateProperty";

		public static readonly StaticString UpdateDescriptor = "UpdateDescriptor";

		public static readonly StaticString UpdateHealth = "UpdateHealth";

		public static readonly StaticString UpdateShield = "UpdateShield";

		public static readonly StaticString DeactivateShield = "DeactivateShield";

		public static readonly StaticString ReactivateShield = "ReactivateShield";

		public static readonly StaticString UpdateFormationOffset = "UpdateFormationOffset";

		public static readonly StaticString Hit = "Hit";

		public static readonly StaticString Destruction = "Destruction";

		public static readonly StaticString DestructionComplete = "DestructionComplete";

		public static readonly StaticString Deactivation = "Deactivation";

		public static readonly StaticString PrepareAttack = "PrepareAttack";

		public static readonly StaticString CreateSalvo = "CreateSalvo";

		public static readonly StaticString DestroySalvo = "DestroySalvo";

		public static readonly StaticString StartRotationDamping = "StartRotationDamping";

		public static readonly StaticString ResetRollAlterationParameters = "UpdateRollAlterationParameters";

		public static readonly StaticString JoinMetaFormation = "JoinMetaFormation";

		public static readonly StaticString LeaveMetaFormation = "LeaveMetaFormation";

		public static readonly StaticString UpdateSquadronMotionIntention = "UpdateSquadronMotionIntention";

		public static readonly StaticString SquadronAttack = "SquadronAttack";
	}
}
