namespace Cyrotor.Unity.View.Mapping
{
    using Cyrotor.Unity.Framework;

    /// <summary>
    /// What the add-ins of a mapping traversal read from it: the interpreter context in which the
    /// node expressions of the simulation object are evaluated.
    /// </summary>
    public interface ISimulationObjectTraversal
    {
        InterpreterContext InterpreterContext { get; }
    }
}
