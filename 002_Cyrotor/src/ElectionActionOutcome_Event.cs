/*
 * Election outcome named after an event, with a title looked up from EventName; Apply rolls a
 * probability seeded from game and senate values and returns false when the roll fails.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;
using UnityEngine;

public class ElectionActionOutcome_Event : ElectionActionOutcome, ITitleProvider
{
	[XmlIgnore]
	public string Title
	{
		get
		{
			return Gui.GetTitle(this.EventName);
		}
	}

	[XmlAttribute("EventName")]
	public string EventName { get; set; }

	public string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
	{
		return string.Empty;
	}
	public override bool Apply(Senate senate)
	{
		if (senate == null)
		{
			throw new NullReferenceException("senate");
		}
		var iGameService = Services.GetService<IGameService>();
		var game = iGameService.Game as Game;
		// The seed adds the galaxy seed, the current turn, the senate's random seed and this
		// outcome's Index, so it shifts each turn and between outcomes.
		if (base.ProbabilityRollSucceed((int)game.Galaxy.Seed + game.Turn + senate.RandomSeed + this.Index))
		{
			throw new NotImplementedException("Consequence_Event.Apply()");
		}
		return false;
	}
	public override string ToString()
	{
		return string.Format("{0} {1}", base.GetType(), this.EventName);
	}
}
