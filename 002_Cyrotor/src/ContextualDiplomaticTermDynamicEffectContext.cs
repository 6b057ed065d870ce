/*
 * Records which sub-effect of a named dynamic effect was chosen, the parameter it was given, and
 * which empire holds the choice. The helper properties read the untyped Parameter as a GUID, a
 * term, or a list of tributes. The class serializes in two ways. Pack and Unpack write a binary
 * stream in a fixed order with an integer tag for the parameter's type. The attribute and element
 * methods go through the framework serializer and rebuild a GUID parameter on read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using UnityEngine;

public class ContextualDiplomaticTermDynamicEffectContext : Cyrotor.Serialization.ISerializable
{
	public ContextualDiplomaticTermDynamicEffectContext(StaticString name, int effectIndex, object parameter, bool firstEmpireHasChoice)
	{
		this.Name = name;
		this.EffectIndex = effectIndex;
		this.Parameter = parameter;
		this.FirstEmpireHasChoice = firstEmpireHasChoice;
	}

	/// <summary>
	/// Used for deserialization. Unpack or the Serialize methods fill in the fields afterwards.
	/// </summary>
	public ContextualDiplomaticTermDynamicEffectContext()
	{
	}

	/// <summary>
	/// Returns the parameter's GUID as a 64-bit value, or 0 when the parameter is not a
	/// GameEntityGUID.
	/// </summary>
	public ulong GameEntityGUID
	{
		get
		{
			if (this.Parameter is GameEntityGUID)
			{
				return (GameEntityGUID)this.Parameter;
			}
			return 0uL;
		}
	}

	/// <summary>
	/// Yields the parameter as a single term when it is a DiplomaticTerm, and yields nothing
	/// otherwise.
	/// </summary>
	public IEnumerable<DiplomaticTerm> DiplomaticTerms
	{
		get
		{
			DiplomaticTerm term = this.Parameter as DiplomaticTerm;
			if (term != null)
			{
				yield return term;
			}
			yield break;
		}
	}

	/// <summary>
	/// Yields each tribute when the parameter is a tribute list, and yields nothing otherwise.
	/// </summary>
	public IEnumerable<DiplomaticTribute> DiplomaticTributeList
	{
		get
		{
			var term = this.Parameter as ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.DiplomaticTributeList;
			if (term != null)
			{
				foreach (var tribute in term.Tributes)
				{
					yield return tribute;
				}
			}
			yield break;
		}
	}

	public StaticString Name { get; private set; }

	public int EffectIndex { get; private set; }   

	public object Parameter { get; private set; }

	public bool FirstEmpireHasChoice {get; private set; }

	/// <summary>
	/// Resolves the sub-effect through the definition and returns an empty string if none is found.
	/// The empire with the choice is always passed first.
	/// </summary>
	public string GetLocalizedTitle(ContextualDiplomaticTermDefinition definition, Empire firstEmpire, Empire secondEmpire, IGameEntity context)
	{
		ContextualDiplomaticTermSubDynamicEffect dynamicEffect = definition.GetDynamicEffect(this.Name, this.EffectIndex);
		if (dynamicEffect == null)
		{
			return string.Empty;
		}
		if (this.FirstEmpireHasChoice)
		{
			return dynamicEffect.GetLocalizedTitle(firstEmpire, secondEmpire, this.Parameter, context);
		}
		return dynamicEffect.GetLocalizedTitle(secondEmpire, firstEmpire, this.Parameter, context);
	}

	/// <summary>
	/// Equality compares EffectIndex, Name and Parameter. FirstEmpireHasChoice plays no part in it.
	/// </summary>
	public override bool Equals(object obj)
	{
		return this.Equals((ContextualDiplomaticTermDynamicEffectContext)obj);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	/// <summary>
	/// The binary layout is name, index, choice flag, an Int32 type tag and then the payload. The
	/// tags 0 to 3 follow the order of the ParameterType enum that Unpack reads them as, so the two
	/// must stay in step.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		writer.Write(this.Name);
		writer.Write(this.EffectIndex);
		writer.Write(this.FirstEmpireHasChoice);
		if (this.Parameter == null)
		{
			writer.Write(0);
		}
		else if (this.Parameter is GameEntityGUID)
		{
			writer.Write(1);
			writer.Write((GameEntityGUID)this.Parameter);
		}
		else if (this.Parameter is DiplomaticTerm)
		{
			writer.Write(2);
			DiplomaticTerm diplomaticTerm = this.Parameter as DiplomaticTerm;
			// The runtime type's full name is written ahead of the term's own data so that Unpack
			// can create the right subclass.
			writer.Write(diplomaticTerm.GetType().FullName);
			diplomaticTerm.Pack(writer);
		}
		else if (this.Parameter is ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.DiplomaticTributeList)
		{
			writer.Write(3);
			ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.DiplomaticTributeList diplomaticTributeList = this.Parameter as ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.DiplomaticTributeList;
			diplomaticTributeList.Pack(writer);
		}
		else
		{
			throw new NotImplementedException(string.Format("Parameter type '{0}' is unsupported.", this.Parameter.GetType()));
		}
	}

	public void Unpack(BinaryReader reader)
	{
		this.Name = reader.ReadString();
		this.EffectIndex = reader.ReadInt32();
		this.FirstEmpireHasChoice = reader.ReadBoolean();
		// A tag outside the four cases matches no branch, and Parameter keeps whatever value it
		// had before.
		switch ((ContextualDiplomaticTermDynamicEffectContext.ParameterType)reader.ReadInt32())
		{
		case ContextualDiplomaticTermDynamicEffectContext.ParameterType.Null:
			this.Parameter = null;
			break;
		case ContextualDiplomaticTermDynamicEffectContext.ParameterType.GameEntityGUID:
			this.Parameter = (GameEntityGUID)reader.ReadUInt64();
			break;
		case ContextualDiplomaticTermDynamicEffectContext.ParameterType.DiplomaticTerm:
		{
			string typeName = reader.ReadString();
			Type type = Type.GetType(typeName);
			// Accepts only a resolvable, concrete type that derives from DiplomaticTerm.
			if (type == null || type.IsAbstract || !typeof(DiplomaticTerm).IsAssignableFrom(type))
			{
				throw new SerializationException(string.Format("Parameter type '{0}' is unsupported.", typeName));
			}
			// The term is created without running a constructor, so all of its state must come
			// from its own Unpack.
			DiplomaticTerm diplomaticTerm = FormatterServices.GetUninitializedObject(type) as DiplomaticTerm;
			diplomaticTerm.Unpack(reader);
			this.Parameter = diplomaticTerm;
			break;
		}
		case ContextualDiplomaticTermDynamicEffectContext.ParameterType.DiplomaticTributeList:
		{
			ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.DiplomaticTributeList diplomaticTributeList = new ContextualDiplomaticTermDynamicEffect_DiplomaticTribute.DiplomaticTributeList();
			diplomaticTributeList.Unpack(reader);
			this.Parameter = diplomaticTributeList;
			break;
		}
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Name = serializer.SerializeAttribute<StaticString>("Name", this.Name);
		this.EffectIndex = serializer.SerializeAttribute<int>("EffectIndex", this.EffectIndex);
		this.FirstEmpireHasChoice = serializer.SerializeAttribute<bool>("FirstEmpireHasChoice", this.FirstEmpireHasChoice);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The IsGUID element has to come before Parameter in both modes. On read it tells the code
		// to rebuild the parameter as a GameEntityGUID from its value converted to ulong.
		bool isGUID = serializer.SerializeElement<bool>("IsGUID", this.Parameter is GameEntityGUID);
		this.Parameter = serializer.SerializeElement<object>("Parameter", this.Parameter, SerializationOption.Polymorphism);
		if (serializer.Mode == Serializer.SerializationMode.Read && isGUID)
		{
			this.Parameter = new GameEntityGUID(System.Convert.ToUInt64(this.Parameter));
		}
	}

	private bool Equals(ContextualDiplomaticTermDynamicEffectContext other)
	{
		return this.EffectIndex == other.EffectIndex && this.Name == other.Name && (this.Parameter == null ? other.Parameter == null : this.Parameter.Equals(other.Parameter));
	}

	private enum ParameterType
	{
		Null,
		GameEntityGUID,
		DiplomaticTerm,
		DiplomaticTributeList
	}
}
