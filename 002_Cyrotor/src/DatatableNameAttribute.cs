using System;

/// <summary>
/// Names the datatable that holds the elements of a definition class.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class DatatableNameAttribute : Attribute
{
	public DatatableNameAttribute(string name)
	{
		this.Name = name;
	}

	public string Name { get; private set; }
}
