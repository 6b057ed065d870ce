/*
 * Extends ILevelHolder with a read-only list of active ranks and methods to update, apply and
 * unapply ranks, each with an optional refresh flag.
 */
using System.Collections.ObjectModel;
using Cyrotor.Unity.Gui;
public interface IRankHolder : ILevelHolder
{
    ReadOnlyCollection<RankDefinition> ActiveRanks { get; }

    void UpdateRanks();

    void ApplyRank(RankDefinition rankDefinition, bool refresh = true);

    void UnapplyRank(RankDefinition rankDefinition, bool refresh = true);
}
