using System;

/// <summary>
/// Marks a downloadable content class for the downloadable content service to find.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class DownloadableContentDataAttribute : Attribute
{
}
