/*
 * An empire event that carries the list of resource names it concerns. The list is stored by
 * reference, and no extra base arguments are passed.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using System.Collections.Generic;

public class EventBailiffImminent : EmpireEvent
{
	public EventBailiffImminent(Cyrotor.Unity.Game.Empire empire, List<StaticString> concernedResources) : base(empire, new object[0])
	{
		this.ConcernedResources = concernedResources;
	}

	public List<StaticString> ConcernedResources { get; private set; }
}
