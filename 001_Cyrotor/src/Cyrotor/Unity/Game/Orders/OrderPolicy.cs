namespace Cyrotor.Unity.Game.Orders
{
    /// <summary>
    /// What a rule of an order policy chain does with an order. Unset, the default, is what a
    /// resolve that found no rule answers.
    /// </summary>
    public enum OrderPolicy
    {
        Unset,
        Pass,
        Allowed,
        Process,
        Log,
        Throw,
        Block,
        Deny,
        Reject,
        Drop,
        Discard,
        Ignore,
        Delay,
        Queue
    }
}
