/*
 * Computes a cost from an interpreter formula given as the XML element text, with the resource
 * name and both flags as attributes. Setting the text tokenizes it to reverse Polish notation
 * once, and each GetValue call runs those tokens against the context. Clone and the protected
 * constructor pass the formula as text, so it is re-tokenized in the copy.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class CustomConstructionCost : ICost
{
	private object[] interpreterTokens;

	private string initialValue = string.Empty;

	[XmlAttribute]
	[DefaultValue(false)]
	public bool Instant { get; set; }

	[XmlAttribute]
	[DefaultValue(false)]
	public bool InstantOnCompletion { get; set; }

	[XmlIgnore]
	public StaticString ResourceName { get; protected set; }

	[XmlText]
	public string XmlSerializableInterperterValue
	{
		get
		{
			return this.initialValue;
		}
		set
		{
			this.initialValue = value;
			// Tokens are rebuilt on every set, so XML loading, Deserialize and cloning all leave
			// interpreterTokens matching initialValue.
			this.interpreterTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
	}

	[XmlAttribute("ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return this.ResourceName;
		}
		set
		{
			this.ResourceName = value;
		}
	}

	public CustomConstructionCost()
	{
		this.Instant = false;
		this.InstantOnCompletion = false;
	}

	protected CustomConstructionCost(StaticString resourceName, string xmlSerializableInterperterValue, bool instant, bool instantOnCompletion)
	{
		this.ResourceName = resourceName;
		this.XmlSerializableInterperterValue = xmlSerializableInterperterValue;
		this.Instant = instant;
		this.InstantOnCompletion = instantOnCompletion;
	}

	/// <summary>
	/// Derived types that don't override this get a base CustomConstructionCost, not an instance of
	/// their own type.
	/// </summary>
	public virtual ICost Clone()
	{
		return new CustomConstructionCost(this.ResourceName, this.XmlSerializableInterperterValue, this.Instant, this.InstantOnCompletion);
	}

	public float GetValue(InterpreterContext context)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}
		try
		{
			object obj = Interpreter.Execute(this.interpreterTokens, context);
			// A result that is null or not a boxed float, such as an integer, is logged with the
			// formula text and turned into 0.
			if (obj == null || !(obj is float))
			{
				string arg = this.initialValue;
				object loggedValue = obj ?? "null";
				Diagnostics.LogWarning("The interpreter has returned an invalid value ({1}), initial value was ({0}).", new object[]
				{
					arg,
					loggedValue
				});
				return 0f;
			}
			return (float)obj;
		}
		catch (Exception exception)
		{
			// Any exception is logged under the framework flag and swallowed, and the method then
			// falls through to return 0.
			Diagnostics.LogError(Diagnostics.Flags.Framework, "An exception was raised when computing CustomConstructionCost value.");
			Diagnostics.LogException(exception);
		}
		return 0f;
	}

	/// <summary>
	/// Reads in the same order Serialize writes: Instant, InstantOnCompletion, resource name,
	/// formula text.
	/// </summary>
	public void Deserialize(BinaryReader reader)
	{
		this.Instant = reader.ReadBoolean();
		this.InstantOnCompletion = reader.ReadBoolean();
		this.XmlSerializableResourceName = reader.ReadString();
		this.XmlSerializableInterperterValue = reader.ReadString();
	}

	/// <summary>
	/// The formula goes out as its text, not as tokens, so Deserialize re-tokenizes it on the way
	/// back in.
	/// </summary>
	public void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Instant);
		writer.Write(this.InstantOnCompletion);
		writer.Write(this.XmlSerializableResourceName);
		writer.Write(this.XmlSerializableInterperterValue);
	}
}
