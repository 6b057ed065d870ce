/// <summary>
/// Parameterless callback for the end of a discovery rendering sequence.
/// </summary>
public delegate void DiscoveryRendererServiceOnSequenceEnd();
