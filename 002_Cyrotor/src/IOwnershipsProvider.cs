/*
 * Exposes an enumerable of IOwnershipProvider entries.
 */
using System.Collections.Generic;

public interface IOwnershipsProvider
{
	IEnumerable<IOwnershipProvider> Ownerships { get; }
}
