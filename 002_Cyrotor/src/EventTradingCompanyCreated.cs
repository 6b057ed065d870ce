/*
 * Reports a new trading company for an empire. It feeds scoring under the fixed
 * headquarters-placed reference, so every creation scores the same whatever the company.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventTradingCompanyCreated : EmpireEvent, IScoreProviderEvent
{
	public EventTradingCompanyCreated(Cyrotor.Unity.Game.Empire empire, TradingCompany company) : base(empire)
	{
		TradingCompany = company;
	}

	public StaticString ScoreProviderReferenceName
	{
		get { return ScoreProviderEvent.TradingCompanyHQPlaced; }
	}

	public TradingCompany TradingCompany { get; private set; }

	#region IScoreProviderEvent

	/// <summary>
	/// Explicit interface members forward to the base event's empire and instigator.
	/// </summary>
	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
	{
		get { return base.Empire; }
	}

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
	{
		get { return base.Instigator; }
	}

	#endregion
}
