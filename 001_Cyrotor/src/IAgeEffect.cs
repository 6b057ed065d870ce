/// <summary>
/// An effect tied to a transform pushes onto a command buffer, then pops.
/// </summary>
public interface IAgeEffect
{
	AgeTransform EffectTransform { get; }

	bool Push(AgeCommandBuffer commandBuffer);

	void Pop(AgeCommandBuffer commandBuffer);
}
