/*
 * Carries a fixed war-point amount won in a ground battle against an opponent.
 * TryApplyWarPointsGain finds the war opposing the two empires and credits the amount to this
 * empire's entry in its own war group. It returns false only when no such war exists.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventWarPointsGainedFromGroundBattle : EmpireEvent, IWarPointsProvider
{
	public EventWarPointsGainedFromGroundBattle(Empire empire, Empire opponent, float warPoints) : base(empire)
	{
		Opponent = opponent;
		WarPoints = warPoints;
	}

	public Empire Opponent { get; private set; }
	public float WarPoints { get; private set; }

	#region IWarPointsProvider

	public bool TryApplyWarPointsGain()
	{
		var diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		WarInstance warInstance = null;
		if (!diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires((Empire)this.Empire, this.Opponent, out warInstance))
		{
			return false;
		}

		// The amount is transferred as given, with no clamping.
		warInstance.GetWarGroup(Empire.Index).GetWarEmpire(Empire.Index).TransferWarPoints(this.WarPoints, WarEmpire.Sources.GroundBattle);
		if (GameManager.Preferences.DiplomacyCompleteLogs)
		{
			Game.Log("[IWarPointsProvider] Transfer {0:0.00} WP to {1} based on '{2}'.", this.WarPoints, this.Empire.Name, this.GetType());
		}
		return true;
	}

	#endregion
}
