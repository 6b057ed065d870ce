/*
 * Exposes the threshold items of a population collection bonus trait as an array.
 */
using Cyrotor;

public interface IPopulationCollectionBonusProvider
{
	PopulationCollectionBonusTrait.Item[] ThresholdItems { get; }
}
