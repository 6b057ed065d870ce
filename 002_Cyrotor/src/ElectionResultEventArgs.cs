using System;

/// <summary>
/// Carries an election result to handlers by reference; the result is not copied.
/// </summary>
public class ElectionResultEventArgs : EventArgs
{
    #region Public Properties

    /// <summary>
    /// Get the election result hold in this eventargs.
    /// </summary>
    public ElectionResult ElectionResult { get; private set; }

    #endregion

    #region Constructor

    public ElectionResultEventArgs(ElectionResult electionResult)
    {
        this.ElectionResult = electionResult;
    }

    #endregion
}
