/*
 * Base for helper expression nodes: each node evaluates to a float for a context, and the
 * post-deserialization check does nothing unless a subclass overrides it.
 */
#region
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;
#endregion

public abstract class TechnologyHelperOperationItem
{
    protected TechnologyHelperOperationItem()
    { }

    public abstract float GetValue(TechnologyHelperOperationContext context);

    public virtual void PostDeserialization(StaticString definitionName)
    {
    }
}
