/*
 * Named reference to a quest variable: only VarName is serialized, and the variable itself is
 * attached through the two-argument constructor, which decorators call during Initialize. Reads
 * are forwarded to the variable, and while none is bound they report failure. QuestOutputArgument
 * reuses the same binding and exposes the bound variable so a decorator can write its result into
 * it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;

public class QuestInputArgument : ISerializable
{
	public QuestInputArgument()
	{
		VarName = string.Empty;
		Variable = null;
	}

	public QuestInputArgument(string varName, QuestVariable variable)
	{
		VarName = varName;
		Variable = variable;
	}

	[XmlAttribute("VarName")]
	public string VarName { get; set; }

	/// <summary>
	/// True once a variable is bound; an argument created by the parameterless constructor or by
	/// deserialization starts unbound.
	/// </summary>
	[XmlIgnore]
	public bool IsValid 
	{
		get
		{
			return this.Variable != null;
		}
	}
	
	/// <summary>
	/// Gets the referenced variable.
	/// </summary>
	[XmlIgnore]
	protected QuestVariable Variable { get; set; }

	#region Methods

	/// <summary>
	/// Gets the argument value (as an object).
	/// </summary>
	public object GetValue()
	{
		// Returns the variable's Object, or null while unbound.
		if (this.Variable != null)
		{
			return this.Variable.Object;
		}

		return null;
	}

	/// <summary>
	/// Two unbound arguments count as equal. A bound argument defers to the variable's
	/// HasSameValue, while an unbound one matches only an unbound other.
	/// </summary>
	public bool HasSameValue(QuestInputArgument other)
	{
		if (this.Variable != null)
		{
			return this.Variable.HasSameValue(other.Variable);
		}
		return other.Variable == null;
	}

	/// <summary>
	/// Gets the value of this argument.
	/// </summary>
	public bool TryGetValue<T>(out T value)
	{
		if (this.Variable != null)
		{
			return this.Variable.TryGetValue<T>(out value);
		}

		// While unbound, value is default(T), for example 0 for int or null for a reference type,
		// and the call returns false.
		value = default(T);
		return false;
	}

	public bool TryGetEnumerableValue<T>(out IEnumerable<T> value)
	{
		if (this.Variable != null)
		{
			return this.Variable.TryGetEnumerableValue<T>(out value);
		}
		// While unbound, the enumerable is null and the call returns false.
		value = null;
		return false;
	}

	public override string ToString()
	{
		return "Argument: " + this.Variable.ToString();
	}

	#endregion

	#region ISerializable

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		VarName = serializer.SerializeAttribute<string>("VarName", VarName);
	}

	/// <summary>
	/// No child elements: the argument is represented only by its VarName attribute.
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	#endregion
}

public class QuestOutputArgument : QuestInputArgument
{
	public QuestOutputArgument()
	{
		
	}

	public QuestOutputArgument(string varName, QuestVariable variable) : base(varName, variable)
	{
		
	}

	/// <summary>
	/// Exposes the protected Variable so decorators can write outputs by setting its Object.
	/// </summary>
	[XmlIgnore]
	public QuestVariable OutputVariable
	{
		get
		{
			return this.Variable;
		}
	}
}
