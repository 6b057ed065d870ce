/*
 * Computes a cost from a formula held as XML text and evaluated by the interpreter against a
 * caller-supplied context. Setting the text tokenizes it to reverse Polish notation, and GetValue
 * only executes the stored tokens. The resource name is not read from XML: it starts empty and is
 * supplied through Initialize, and an error is logged if GetValue runs first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class CustomAnonymousCost : ICost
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
	public StaticString ResourceName { get; private set; }

	[XmlText]
	public string XmlSerializableInterpreterValue
	{
		get
		{
			return this.initialValue;
		}
		set
		{
			this.initialValue = value;
			// Tokenizing in the setter keeps the parsed form in step with the text, including when
			// Deserialize or the private constructor sets it.
			this.interpreterTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
	}

	public CustomAnonymousCost()
	{
		this.ResourceName = StaticString.Empty;
		this.Instant = false;
		this.InstantOnCompletion = false;
	}

	private CustomAnonymousCost(StaticString resourceName, string xmlSerializableInterperterValue, bool instant, bool instantOnCompletion)
	{
		this.ResourceName = resourceName;
		this.XmlSerializableInterpreterValue = xmlSerializableInterperterValue;
		this.Instant = instant;
		this.InstantOnCompletion = instantOnCompletion;
	}

	public void Initialize(ICostResourceNameProvider provider)
	{
		this.ResourceName = provider.ResourceName;
	}

	public ICost Clone()
	{
		return new CustomAnonymousCost(this.ResourceName, this.XmlSerializableInterpreterValue, this.Instant, this.InstantOnCompletion);
	}

	public float GetValue(InterpreterContext context)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}
		if (StaticString.IsNullOrEmpty(this.ResourceName))
		{
			Game.LogError("A custom anonymous cost was evaluated before the resource name was set.", new object[0]);
		}
		try
		{
			object obj = Interpreter.Execute(this.interpreterTokens, context);
			// Only a boxed float is accepted; an int or double result, for example 3 instead of
			// 3f, fails the is-float test and yields 0 with a warning.
			if (obj == null || !(obj is float))
			{
				string arg = this.initialValue;
				object returnedValue = obj ?? "null";
				Diagnostics.LogWarning("The interpreter has returned an invalid value ({1}), initial value was ({0}).", new object[]
				{
					arg,
					returnedValue
				});
				return 0f;
			}
			return (float)obj;
		}
		catch (Exception exception)
		{
			// Exceptions from the interpreter are logged and swallowed, so callers get 0 rather
			// than a throw.
			Diagnostics.LogException(exception);
		}
		return 0f;
	}

	/// <summary>
	/// Stream order is Instant, resource name, formula text, matching Serialize; the formula is
	/// re-tokenized through the property setter.
	/// </summary>
	public void Deserialize(BinaryReader reader)
	{
		this.Instant = reader.ReadBoolean();
		this.ResourceName = reader.ReadString();
		this.XmlSerializableInterpreterValue = reader.ReadString();
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Instant);
		writer.Write(this.ResourceName);
		writer.Write(this.XmlSerializableInterpreterValue);
	}
}
