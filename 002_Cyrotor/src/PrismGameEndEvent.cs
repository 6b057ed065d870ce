using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Prism;
using Cyrotor.Unity.Session;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Specifies a game end event.
/// </summary>
public class PrismGameEndEvent : PrismGameEvent
{
	#region Constant Fields
	/// <summary>
	/// Specifies the id of the prism event related to the game end.
	/// </summary>
	public static readonly StaticString Id = (StaticString)"5.04.03";

	/// <summary>
	/// Specifies the name of the prism event related to the game end.
	/// </summary>
	public static readonly StaticString Name = (StaticString)"Game End";
	#endregion

	#region Fields
	[JsonProperty("turn")]
	public int Turn;

	[JsonProperty("victoryType")]
	public string VictoryType;

	[JsonProperty("tutorialPanelCount")]
	public int TutorialPanelCount;

	[JsonProperty("numberoftradecompanies")]
	public int NumberOfTradeCompanies;
	#endregion

	#region Constructors
	/// <summary>
	/// Initializes a new instance of the <see cref="PrismGameEndEvent"/> class.
	/// </summary>
	public PrismGameEndEvent()
		: base()
	{
		this.EventID = Id;
		this.EventName = Name;
	}

	/// <summary>
	/// No DestroyAfterSending override here, so the base behaviour applies.
	/// </summary>
	public override IEnumerator FillCoroutine()
	{
		yield return base.FillCoroutine();

		if (this.Game != null)
		{
			Turn = this.Game.Turn;
			// Reset so that filling again does not add to an earlier count.
			TutorialPanelCount = 0;

			IQuestRepositoryService questRepositoryService = Services.GetService<IQuestRepositoryService>();
			// Counts only the quests of the player's empire whose definition is a
			// TutorialDefinition.
			foreach (Quest quest in questRepositoryService.AsEnumerable(this.Empire.Index))
			{
				if (quest.QuestDefinition is TutorialDefinition)
				{
					TutorialPanelCount++;
				}
			}
			NumberOfTradeCompanies = (int) this.Empire.GetPropertyValue(SimulationProperties.Empire.NumberOfTradingCompanies);
		}
	}
	#endregion
}
