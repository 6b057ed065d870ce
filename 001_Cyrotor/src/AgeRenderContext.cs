/// <summary>
/// Pairs one context's data with the id of the previous context, which starts as
/// AgeRenderDataId.Invalid.
/// </summary>
public struct AgeRenderContext <Data> : IAgeRenderContext
{
    public Data ContextData;

    public AgeRenderContext( Data contextData, string debug = null, int instId = 0) : this()
    {
        ContextData     = contextData;
        PreviousContext = AgeRenderDataId.Invalid;
    }

    public AgeRenderDataId PreviousContext { get; set; }
};
