using System.Xml.Serialization;

/// <summary>
/// XML serializable part of <see cref="Improvement"/>.
/// </summary>
public class ImprovementDefinition
{ }
