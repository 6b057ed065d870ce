/*
 * Base for term conditions: Check decides whether a term applies between two empires and adds
 * candidate context GUIDs to the list; CheckContext tests a single entity; and GetFallbackContext
 * by default reports no fallback and sets the GUID to Zero.
 */
using System.Collections.Generic;

public abstract class ContextualDiplomaticTermCondition
{
	public abstract bool Check(Empire firstEmpire, Empire secondEmpire, List<GameEntityGUID> availableContexts);

	public abstract bool CheckContext(Empire firstEmpire, Empire secondEmpire, IGameEntity context);

	public virtual bool GetFallbackContext(Empire firstEmpire, Empire secondEmpire, out GameEntityGUID context)
	{
		context = GameEntityGUID.Zero;
		return false;
	}

	protected ContextualDiplomaticTermCondition()
	{
	}
}
