/*
 * Exposes technology unlocks as a list of GuiUnlock entries.
 */
using System.Collections.Generic;
public interface ITechnologyUnlocksProvider
{
    List<GuiUnlock> TechnologyUnlocks { get; }
}
