/*
 * Immutable result of pricing one hop: the cost, which is positive infinity when the hop is
 * impossible, and the chosen transport method.
 */
#region Using Clauses


#endregion
// ReSharper disable once CheckNamespace
public struct PathfindingTransitionCost
{
    #region Constructors and Finalizer

    /// <summary>
    /// Chains to the default struct constructor so the auto-properties can be assigned.
    /// </summary>
    public PathfindingTransitionCost(float cost, PathfindingTransitionMethod method)
        : this()
    {
        this.Cost = cost;
        this.Method = method;
    }

    #endregion

    #region Public Properties

    public float Cost { get; private set; }

    public PathfindingTransitionMethod Method { get; private set; }

    #endregion
}
