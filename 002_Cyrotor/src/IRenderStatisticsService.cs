/*
 * Reports screen occupation percentages for each empire index, plus separate unexplored and
 * neutral percentages.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
public interface IRenderStatisticsService : IService {
    float[] ScreenOccupationPercentByEmpireIndex { get; }
    float UnexploredScreenOccupationPercent { get; }
    float NeutralScreenOccupationPercent { get; }
}
