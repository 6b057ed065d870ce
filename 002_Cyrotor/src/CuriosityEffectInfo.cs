/*
 * Abstract base that describes a curiosity effect for the UI. Subclasses supply titles, tooltip
 * data, an image and an importance rank, and may add serialized attributes; the base class itself
 * serializes nothing.
 */
using Cyrotor;
using Cyrotor.Serialization;
using UnityEngine;

public abstract class CuriosityEffectInfo : ISerializable
{
	/// <summary>
	/// The key is built from the runtime type name, so CuriosityEffectInfo_Module yields
	/// "%CuriosityEffectModuleCategoryTitle".
	/// </summary>
	public virtual string CategoryTitle
	{
		get
		{
			string typeName = this.GetType().ToString();
			string effectName = typeName.Replace("CuriosityEffectInfo_", "CuriosityEffect");
			return string.Format("%{0}CategoryTitle", effectName);
		}
	}

	public virtual bool TooltipAnchored
	{
		get
		{
			return false;
		}
	}

	public virtual bool IsNegative
	{
		get
		{
			return false;
		}
	}

	public abstract string EffectTypeTitle { get; }

	public abstract string TooltipClass { get; }

	public abstract string TooltipContent { get; }

	public abstract object TooltipTarget { get; }

	public abstract Texture2D Image { get; }

	protected abstract int Importance { get; }

	public abstract string GetEffectRewardInfo();

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
