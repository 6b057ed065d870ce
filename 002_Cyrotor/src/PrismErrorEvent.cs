using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Prism;
using Newtonsoft.Json;
using System.Collections;
using UnityEngine;

/// <summary>
/// Specifies an Error event.
/// </summary>
public class PrismErrorEvent : PrismGameEvent
{
	#region Constant Fields
	/// <summary>
	/// Specifies the id of the prism event related to the send of error message.
	/// </summary>
	public static readonly StaticString Id = (StaticString)"5.19.01";

	/// <summary>
	/// Specifies the name of the prism event related to the send of error message.
	/// </summary>
	public static readonly StaticString Name = (StaticString)"Error";
	#endregion

	#region Fields
	/// <summary>
	/// The JSON key contains a space; it is sent exactly as written.
	/// </summary>
	[JsonProperty("error message")]
	public string ErrorMessage;

	[JsonProperty("callstack")]
	public string CallStack;

	[JsonProperty("turn")]
	public int Turn;
	#endregion

	#region Constructors
	/// <summary>
	/// Initializes a new instance of the <see cref="PrismErrorEvent"/> class.
	/// </summary>
	public PrismErrorEvent()
	{
		EventID = Id;
		EventName = Name;
	}
	#endregion

	#region Methods
	public override bool DestroyAfterSending { get { return true; } }
	/// <summary>
	/// An error raised outside a game keeps Turn at 0 and may leave GameID unset.
	/// </summary>
	public override IEnumerator FillCoroutine()
	{
		yield return base.FillCoroutine();
		if (this.Game != null)
		{
			Turn = this.Game.Turn;
		}
	}
	#endregion Methods
}
