using System;

/// <summary>
/// Raised by an outpost when the colony that sends it growth changes; either may be null.
/// </summary>
public class OutpostMigrationSourceChangedEventArgs : EventArgs
{
	public OutpostMigrationSourceChangedEventArgs(ColonizedStarSystem oldSource, ColonizedStarSystem source)
	{
		this.OldSource = oldSource;
		this.Source = source;
	}

	public ColonizedStarSystem OldSource { get; private set; }

	public ColonizedStarSystem Source { get; private set; }
}
