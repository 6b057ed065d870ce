/// <summary>
/// A drop naming a droplist, resolved like any other reference.
/// </summary>
public class DroppableReferenceList : DroppableReference<Droplist>
{
	public DroppableReferenceList()
	{
	}

	public override string ToString()
	{
		return string.Format("Droppable List (Name: {0})", this.Name);
	}
}
