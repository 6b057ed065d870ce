/*
 * A scheduled realization event with a name, an optional initiator and target, a start time and an
 * optional action id. Initialize binds it to its director owner and assigns its id. CompareTo
 * orders events by time and uses that id to break ties.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

public class EncounterRealizationEvent : IDisposable, IComparable<EncounterRealizationEvent>
{

	private bool disposed;

	/// <summary>
	/// The shorter constructors forward with a null initiator, a null target, or both.
	/// </summary>
	public EncounterRealizationEvent(StaticString eventName, double startTime, uint associatedActionId = 0u)
		: this(eventName, null, null, startTime, associatedActionId)
	{

	}

	public EncounterRealizationEvent(StaticString eventName, IGalaxyEncounterEntity initiator, double startTime, uint associatedActionId = 0u)
		: this(eventName, initiator, null, startTime, associatedActionId)
	{
	}

	public EncounterRealizationEvent(StaticString eventName, IGalaxyEncounterEntity initiator, IGalaxyEncounterEntity target, double startTime, uint associatedActionId = 0u)
	{
		this.Name = eventName;
		this.Initiator = initiator;
		this.Target = target;
		this.StartTime = startTime;
		this.AssociatedActionId = associatedActionId;
	}

	public int EventId { get; private set; }

	public StaticString Name { get; private set; }

	public IGalaxyEncounterEntity Initiator { get; set; }

	public IGalaxyEncounterEntity Target { get; set; }

	/// <summary>
	/// Constant zero, so the priority step in CompareTo never separates two events.
	/// </summary>
	public int Priority
	{
		get
		{
			return 0;
		}
	}

	public double StartTime { get; set; }

	public IGalaxyEncounterEntity DirectorOwner { get; private set; }

	public uint AssociatedActionId { get; private set; }


	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// Until this runs EventId stays 0, so uninitialised events with equal start times tie with
	/// each other.
	/// </summary>
	public void Initialize(IGalaxyEncounterEntity directorOwner, int eventId)
	{
		this.DirectorOwner = directorOwner;
		this.EventId = eventId;
	}

	/// <summary>
	/// Example: two events at time 1.5 with ids 7 and 3 sort with id 3 first. An event at time 1.0
	/// precedes both, whatever its id.
	/// </summary>
	public int CompareTo(EncounterRealizationEvent other)
	{
		int comparison = this.StartTime.CompareTo(other.StartTime);
		if (comparison == 0)
		{
			comparison = this.Priority.CompareTo(other.Priority);
			if (comparison == 0)
			{
				comparison = this.EventId.CompareTo(other.EventId);
			}
		}
		return comparison;
	}

	public override string ToString()
	{
		// The start time is printed with three integer and two decimal digits, so 12.5 appears as
		// 012.50. A missing initiator or target prints as None.
		return string.Format("({0:000.00}) {1}: initiator={2} target={3} (Id={4})", new object[]
		{
			this.StartTime,
			this.Name,
			(this.Initiator != null) ? this.Initiator.EncounterEntityGUID.ToString() : "None",
			(this.Target != null) ? this.Target.EncounterEntityGUID.ToString() : "None",
			this.EventId,
			this.AssociatedActionId
		});
	}

	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.Initiator = null;
			this.Target = null;
			this.DirectorOwner = null;
			this.Name = null;
			this.disposed = true;
		}
	}
}
