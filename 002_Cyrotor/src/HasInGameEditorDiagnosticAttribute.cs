using System;

/// <summary>
/// Marks a definition class whose elements the in-game editor diagnoses.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public class HasInGameEditorDiagnosticAttribute : Attribute
{
}
