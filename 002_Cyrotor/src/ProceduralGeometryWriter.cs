/// <summary>
/// Callback given a ProceduralGeometryRenderer over a struct type T; it returns nothing.
/// </summary>
public delegate void ProceduralGeometryWriter<T>(ProceduralGeometryRenderer<T> renderer) where T : struct;
