namespace Cyrotor.Unity.Game.Orders
{
    /// <summary>
    /// What a rule of an order policy chain does with an order. Unset, the default, is what a
    /// resolve that found no rule answers. One chain answers the server and the clients alike,
    /// each reading the answer under its own name: Pass lets the order go on (Allowed where the
    /// server runs it, Process where a client does), Deny refuses it with an answer to its sender
    /// (Reject, Discard), Block refuses it silently (Drop, Ignore).
    /// </summary>
    public enum OrderPolicy
    {
        Unset,
        Pass,
        Allowed = Pass,
        Process = Pass,
        Log,
        Deny,
        Reject = Deny,
        Discard = Deny,
        Block,
        Drop = Block,
        Ignore = Block,
        Throw,
        Delay,
        Queue
    }
}
