/*
 * Exposes a List of Garrison objects alongside an Empire.
 */
using System.Collections.Generic;

public interface IGarrisonsListProvider
{
    List<Garrison> Garrisons { get; }
    Empire Empire { get; }
}
