/*
 * Builds an event object by reflection from the type name in EventClass and passes it to the event
 * service. The type needs a public constructor taking (Empire, ActiveGovernment), and the object
 * must be an EmpireEvent. An empty name returns silently; every other failure is logged and the
 * action returns without notifying.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using System;
using System.Reflection;
using System.Xml.Serialization;

public class GovernmentAction_Notify : GovernmentAction
{
	private static readonly Type[] EventConstructorParameterTypes = new Type[]
	{
		typeof(Empire),
		typeof(ActiveGovernment)
	};

	[XmlAttribute("Class")]
	public string EventClass { get; set; }

	public override void Execute(Senate senate, ActiveGovernment activeGovernment)
	{
		IEventService eventService = Services.GetService<IEventService>();
		if (string.IsNullOrEmpty(EventClass))
		{
			return;
		}
		// Type.GetType with a name that is not assembly-qualified searches only the calling
		// assembly and the core library.
		Type type = Type.GetType(EventClass);
		if (type == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.EventManager, "EventClass '{0}' not found.", EventClass);
			return;
		}
		ConstructorInfo constructor = type.GetConstructor(EventConstructorParameterTypes);
		if (constructor == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.EventManager, "No matching constructor found in EventClass '{0}'.", EventClass);
			return;
		}
		// Arguments follow EventConstructorParameterTypes: the senate's empire, then the
		// government passed in.
		EmpireEvent empireEvent = constructor.Invoke(new object[]
		{
			senate.Empire,
			activeGovernment
		}) as EmpireEvent;
		if (empireEvent == null)
		{
			Game.LogError("Cannot instantiate event '{0}'", EventClass);
			return;
		}
		eventService.Notify(empireEvent);
	}
}
