/*
 * A Snapshot built over another snapshot's data and marked read-only, so Write calls on it are
 * ignored.
 */
using Cyrotor.Serialization;

public class EndGameSnapshot : Snapshot
{
    public EndGameSnapshot()
    {
    }

    public EndGameSnapshot(Snapshot snapshot)
        : base(snapshot)
    {
        IsReadOnly = true;
    }
}
