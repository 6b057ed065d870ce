/// <summary>
/// Switches for layout, labels, shaders and quad computation, plus console permission and a
/// read-only check of whether the console can open.
/// </summary>
public interface IAgeOptions
{
	bool ReplicatedStretchNoneSizeError { get; set; }

	bool UseSimplePositionComputation { get; set; }

	bool UseOptimizedLabels { get; set; }

	bool ForceUberShader { get; set; }

	bool UseInlineProcessCommandBuffer { get; set; }

	bool BatchGPUQuadComputation { get; set; }

	bool UseOptiQuadComputation { get; set; }

	AgeProfiler.ConsolePermission ConsolePermission { get; set; }

	bool CanOpenConsole { get; }
}
