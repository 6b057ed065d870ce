using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Prism;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Specifies a game start event.
/// </summary>
public class PrismGameStartEvent : PrismGameEvent
{
	#region Constant Fields
	/// <summary>
	/// Specifies the id of the prism event related to the start of a game.
	/// </summary>
	public static readonly StaticString Id = (StaticString)"5.03.05";

	/// <summary>
	/// Specifies the name of the prism event related to the start of a game.
	/// </summary>
	public static readonly StaticString Name = (StaticString)"Game Start";
	#endregion

	#region Fields
	[JsonProperty("gameDifficulty")]
	public string GameDifficulty;

	[JsonProperty("factionAffinity")]
	public string FactionAffinity;

	[JsonProperty("customFaction")]
	public string CustomFaction;

	[JsonProperty("playerCount")]
	public int PlayerCount;

	[JsonProperty("galaxySize")]
	public string GalaxySize;

	[JsonProperty("galaxyShape")]
	public string GalaxyShape;

	[JsonProperty("gameSpeed")]
	public string GameSpeed;

	[JsonProperty("tutorialDifficulty")]
	public string TutorialDifficulty;

	[JsonProperty("sessionMode")]
	public string SessionMode;

	/// <summary>
	/// Not assigned in FillCoroutine; it stays null unless set from outside.
	/// </summary>
	[JsonProperty("isNewGame")]
	public string IsNewGame;

	#endregion

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="PrismGameStartEvent"/> class.
	/// </summary>
	public PrismGameStartEvent()
	{
		this.EventID = Id;
		this.EventName = Name;
	}
	#endregion Constructors

	#region Methods

	public override IEnumerator FillCoroutine()
	{
		yield return base.FillCoroutine();

		// Both Game and Empire are required. Otherwise every string field stays null and
		// PlayerCount stays 0.
		if (this.Game != null && this.Empire != null)
		{
			Cyrotor.Unity.Session.ISessionService sessionService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Session.ISessionService>();

			if (sessionService != null)
			{
				Session session = sessionService.Session as Session;

				// Lobby values are read from the session as strings, separately from the "last
				// played" registry keys.
				this.GameDifficulty = session.GetLobbyData(LobbyData.GameSettings.GameDifficulty);
				this.FactionAffinity = this.Empire.Faction.Affinity.Name;
				this.CustomFaction = this.Empire.Faction.IsCustom.ToString();
				this.PlayerCount = this.Game.MajorEmpiresCount;
				this.GalaxySize = session.GetLobbyData(LobbyData.WorldSettings.GalaxySize);
				this.GalaxyShape = session.GetLobbyData(LobbyData.WorldSettings.GalaxyShape);
				this.GameSpeed = session.GetLobbyData(LobbyData.GameSettings.GameSpeed);
				// The tutorial mode comes from the gameplay options, not from the lobby data.
				this.TutorialDifficulty = GameManager.GameplayOptionsService.TutorialMode;
				this.SessionMode = session.GetLobbyData(Cyrotor.Unity.Session.LobbyData.SessionMode);
			}
		}

		// Yields one more frame after the fields are filled.
		yield return null;
	}

	#endregion Methods
}
