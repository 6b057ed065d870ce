/*
 * Holds a shared Json.NET serializer, created with default settings by Initialize and cleared by
 * Release.
 */
using Newtonsoft.Json;

public class JsonController
{
    #region Selectors

    public JsonSerializer JsonSerializer { get; set; }

    #endregion

    #region Methodes

    public void Initialize()
    {
        this.JsonSerializer = JsonSerializer.Create();
    }

    public void Release()
    {
        this.JsonSerializer = null;
    }

    #endregion
}
