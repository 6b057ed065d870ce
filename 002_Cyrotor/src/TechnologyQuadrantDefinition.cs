/*
 * Derives two simulation property names from the quadrant's Name and caches each one after it is
 * first built.
 */
using Cyrotor;

public class TechnologyQuadrantDefinition : DatatableElement
{
	private StaticString actualStageNumberPropertyName = StaticString.Empty;

	private StaticString virtualStageNumberPropertyName = StaticString.Empty;

	public TechnologyQuadrantDefinition()
	{
	}

	public StaticString ActualStageNumberPropertyName
	{
		get
		{
			// The empty value marks "not built yet"; with Name "Q" this yields
			// "QActualStageNumber", which is kept even if Name changes later.
			if (this.actualStageNumberPropertyName == StaticString.Empty)
			{
				this.actualStageNumberPropertyName = string.Format("{0}ActualStageNumber", this.Name);
			}
			return this.actualStageNumberPropertyName;
		}
	}

	public StaticString VirtualStageNumberPropertyName
	{
		get
		{
			if (this.virtualStageNumberPropertyName == StaticString.Empty)
			{
				// Same scheme as above: Name "Q" yields "QVirtualStageNumber".
				this.virtualStageNumberPropertyName = string.Format("{0}VirtualStageNumber", this.Name);
			}
			return this.virtualStageNumberPropertyName;
		}
	}
}
