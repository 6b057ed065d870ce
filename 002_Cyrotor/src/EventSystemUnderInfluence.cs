/*
 * Event reporting an ongoing influence capture. It snapshots the conversion progress at
 * construction and keeps the per-turn net conversion passed in. From these two values it estimates
 * the turns left.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventSystemUnderInfluence : EventOnSystemInfluenceCapture
{
	public float ConversionStock
	{
		get;
		private set;
	}

	public float NetConversion
	{
		get;
		private set;
	}

	public int RemainingTurns
	{
		get
		{
			float remainingProgress = 1f - this.ConversionStock;
			// Progress runs toward 1. With ConversionStock 0.4 and NetConversion 0.25, (1 - 0.4) /
			// 0.25 = 2.4, which rounds up to 3 turns.
			return (int)Math.Ceiling((double)(remainingProgress / this.NetConversion));
		}
	}

	public EventSystemUnderInfluence(Empire empire, ColonizedStarSystem colonizedStarSystem, Empire otherEmpire, float netConversion) : base(empire, colonizedStarSystem, otherEmpire)
	{
		// The progress is read once here, so ConversionStock does not follow later changes to the
		// system.
		this.ConversionStock = colonizedStarSystem.GetInfluenceConversionProgress(SystemWhichInfluences.Empire);
		this.NetConversion = netConversion;
	}
}
