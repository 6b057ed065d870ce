using System.Collections;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Prism;

using Newtonsoft.Json;
using System.Collections.Generic;

/// <summary>
/// Specifies a construction completed event.
/// </summary>
public class PrismConstructionEvent : PrismGameEvent
{
	#region Constant Fields
	/// <summary>
	/// Specifies the id of the prism event related to a completed construction.
	/// </summary>
	public static readonly StaticString Id = (StaticString)"5.12.01";

	/// <summary>
	/// Specifies the name of the prism event related to a completed construction.
	/// </summary>
	public static readonly StaticString Name = (StaticString)"Construction completed";
	#endregion

	#region Fields
	[JsonProperty("turn")]
	public int Turn;

	[JsonProperty("constructionName")]
	public string ConstructionName;

	/// <summary>
	/// The system identifier is sent as a string, not as a structured GUID.
	/// </summary>
	[JsonProperty("colonizedStarSystemGUID")]
	public string ColonizedStarSystemGUID;

	[JsonProperty("productionCost")]
	public int ProductionCost;

	[JsonProperty("constructionIndex")]
	public int ConstructionIndex;
	#endregion

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="PrismConstructionEvent"/> class.
	/// </summary>
	public PrismConstructionEvent()
	{
		EventID = Id;
		EventName = Name;
	}
	#endregion Constructors

	#region Methods
	/// <summary>
	/// The instance is destroyed once sent.
	/// </summary>
	public override bool DestroyAfterSending { get { return true; } }

	public override IEnumerator FillCoroutine()
	{
		yield return base.FillCoroutine();
		if (this.Game != null)
		{
			// Uses the current turn as is. Without a game, Turn stays 0.
			Turn = this.Game.Turn;
		}
	}
	#endregion Methods
}
