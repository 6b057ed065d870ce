/*
 * Holds battle simulation targets, exposed read-only, with a method to add one.
 */
using System.Collections.ObjectModel;
public interface IBattleSimulationTargetHolder
{
	ReadOnlyCollection<IBattleSimulationTarget> Targets { get; }

	void AddTarget(IBattleSimulationTarget target);
}
