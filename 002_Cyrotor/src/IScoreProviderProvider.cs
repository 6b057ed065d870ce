/*
 * Exposes a score provider reference as a StaticString.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
public interface IScoreProviderProvider
{
    StaticString ScoreProviderReference { get; }
}
