/*
 * Base for actions a government runs; Tags defaults to null, meaning no tags contributed.
 */
using Cyrotor;
using System.Xml.Serialization;

public abstract class GovernmentAction
{
	public virtual Tags Tags
	{
		get
		{
			return null;
		}
	}

	public abstract void Execute(Senate senate, ActiveGovernment activeGovernment);
}
