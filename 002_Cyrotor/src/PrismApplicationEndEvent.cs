using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Prism;
using Newtonsoft.Json;

/// <summary>
/// Specifies an application end event.
/// </summary>
public class PrismApplicationEndEvent : PrismEvent
{
	#region Constant Fields
	/// <summary>
	/// Specifies the id of the prism event related to the end of application.
	/// </summary>
	public static readonly StaticString Id = (StaticString)"5.02.01";

	/// <summary>
	/// Specifies the name of the prism event related to the end of application.
	/// </summary>
	public static readonly StaticString Name = (StaticString)"Application End";
	#endregion

	#region Constructors
	/// <summary>
	/// Initializes a new instance of the <see cref="PrismApplicationEndEvent"/> class.
	/// </summary>
	public PrismApplicationEndEvent()
	{
		// Only the id and name are set, so this event carries no payload fields of its own.
		EventID = Id;
		EventName = Name;
	}
	#endregion
}
