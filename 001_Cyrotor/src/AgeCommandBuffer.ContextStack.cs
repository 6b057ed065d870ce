/// <summary>
/// The push side of the command buffer's context stacks: a pushed context points back to the one
/// on top before it (its PreviousContext), so the Compute methods walk the chain up to a root; a
/// root context starts a chain of its own.
/// </summary>
public partial class AgeCommandBuffer
{
    public partial class RenderContextBuffer<Data>
    {
        public AgeRenderDataId Push(ref Data context, bool asRoot)
        {
            if (!Allocator.CanReserve())
            {
                Age.LogError("Can not push to RenderContextBuffer");
                return AgeRenderDataId.Invalid;
            }

            int index = Allocator.ReserveIndex();
            context.PreviousContext = asRoot ? AgeRenderDataId.Invalid : LastId;
            Datas[index] = context;
            AgeRenderDataId id = new AgeRenderDataId(RenderDataType, index);
            if (!FirstId.IsValid)
            {
                FirstId = id;
            }
            LastId = id;
            return id;
        }
    }
}
