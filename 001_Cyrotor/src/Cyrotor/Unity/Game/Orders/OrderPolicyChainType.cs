namespace Cyrotor.Unity.Game.Orders
{
    /// <summary>
    /// Which chain of a setup resolves: Client for an order a client sends or processes, Executing
    /// for an order the server processes.
    /// </summary>
    public enum OrderPolicyChainType
    {
        Client,
        Executing
    }
}
