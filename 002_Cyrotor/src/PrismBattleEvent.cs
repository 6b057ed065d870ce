using System.Collections;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Prism;

using Newtonsoft.Json;
using System.Collections.Generic;

/// <summary>
/// Specifies a battle event.
/// </summary>
public class PrismBattleEvent : PrismGameEvent
{
	#region Constant Fields
	/// <summary>
	/// Specifies the id of the prism event related to a battle.
	/// </summary>
	public static readonly StaticString Id = (StaticString)"5.11.02";

	/// <summary>
	/// Specifies the name of the prism event related to a battle.
	/// </summary>
	public static readonly StaticString Name = (StaticString)"Battle";
	#endregion

	#region Fields
	[JsonProperty("turn")]
	public int Turn;

	[JsonProperty("won")]
	public string Won;

	[JsonProperty("watched")]
	public string Watched;

	[JsonProperty("rewatched")]
	public string Rewatched;

	[JsonProperty("usedAdvancedSetup")]
	public string UsedAdvancedSetup;

	[JsonProperty("scanviewActivated")]
	public string ScanviewActivated;

	[JsonProperty("usedAdvancedReport")]
	public string UsedAdvancedReport;

	[JsonProperty("overviewActivated")]
	public string OverviewActivated;
	#endregion

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="PrismBattleEvent"/> class.
	/// </summary>
	public PrismBattleEvent()
	{
		EventID = Id;
		EventName = Name;

		// Flags are strings from bool.ToString, so they are sent as "False" or "True", not as JSON
		// booleans. Setting them with bool.ToString keeps the same spelling.
		this.Won = false.ToString();
		this.Watched = false.ToString();
		this.Rewatched = false.ToString();
		this.UsedAdvancedSetup = false.ToString();
		this.ScanviewActivated = false.ToString();
		this.UsedAdvancedReport = false.ToString();
		this.OverviewActivated = false.ToString();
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
			// Records the turn before Game.Turn: for example, Game.Turn 12 gives 11. Without a
			// game, Turn stays 0.
			Turn = this.Game.Turn - 1;
		}
	}
	#endregion Methods
}
