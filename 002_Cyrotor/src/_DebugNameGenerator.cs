/*
 * Ignores both arguments and always returns the fixed text "default".
 */
using Cyrotor.Unity.Simulation;

public static class _DebugNameGenerator
{
    public static string TestGeneration(MajorEmpire empire, SimulationObject context)
    {
        return "default";
    }
}
