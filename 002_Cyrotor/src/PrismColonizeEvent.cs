using System.Collections;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Prism;

using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Specifies a colonization event.
/// </summary>
public class PrismColonizeEvent : PrismGameEvent
{
	#region Constant Fields
	/// <summary>
	/// Specifies the id of the prism event related to a colonization.
	/// </summary>
	public static readonly StaticString Id = (StaticString)"5.07.03";

	/// <summary>
	/// Specifies the name of the prism event related to a colonization.
	/// </summary>
	public static readonly StaticString Name = (StaticString)"Colonize";

	/// <summary>
	/// These constants are the exact strings sent in ColonizationContext.
	/// </summary>
	public static readonly StaticString ColonizationContextOutpost = "Outpost";
	public static readonly StaticString ColonizationContextColony = "Colony";
	public static readonly StaticString ColonizationContextQuest = "Quest";
	public static readonly StaticString ColonizationContextSystemBuyout = "System Buyout";
	public static readonly StaticString ColonizationContextSystemExchange = "System Exchange";
	public static readonly StaticString ColonizationContextMinorFactionAssimilated = "Minor Faction Assimilated";
	public static readonly StaticString ColonizationContextInfluence = "Influence";
	public static readonly StaticString ColonizationContextGroundBattle = "Ground Battle";
	#endregion

	#region Fields
	[JsonProperty("turn")]
	public int Turn;

	[JsonProperty("colonizationContext")]
	public string ColonizationContext;

	[JsonProperty("starSystemName")]
	public string StarSystemName;

	[JsonProperty("planetName")]
	public string PlanetName;
	#endregion

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="PrismColonizeEvent"/> class.
	/// </summary>
	public PrismColonizeEvent()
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
			// Records the turn after Game.Turn: for example, Game.Turn 12 gives 13. Battle events
			// subtract 1 instead.
			Turn = this.Game.Turn + 1;
		}
	}
	#endregion Methods
}
