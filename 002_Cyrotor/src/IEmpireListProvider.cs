/*
 * Exposes a list of GuiEmpire objects.
 */
using System.Collections.Generic;

public interface IEmpireListProvider
{
	List<GuiEmpire> GuiEmpires { get; }
}
