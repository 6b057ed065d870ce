/*
 * Describes a curiosity effect that grants an amount of a named resource. The amount and the
 * resource name are the serialized state. ResourceDefinition is looked up from the database on the
 * first read and cached in privateResourceDefinition. The display members use the name directly,
 * and the reward line combines the formatted amount, the resource symbol and its localized title.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class CuriosityEffectInfo_Resource : CuriosityEffectInfo
{
	public CuriosityEffectInfo_Resource(float amount, StaticString resourceName)
	{
		this.Amount = amount;
		this.ResourceName = resourceName;
	}

	protected CuriosityEffectInfo_Resource()
	{
	}

	public float Amount { get; private set; }

	public StaticString ResourceName { get; private set; }

	public ResourceDefinition ResourceDefinition
	{
		get
		{
			if (this.privateResourceDefinition == null)
			{
				IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
				Game.AssertNotNull(database);
				// TryGetValue writes straight into the cache field. On failure an error is logged,
				// and the getter still returns whatever that field then holds.
				if (!database.TryGetValue(this.ResourceName, out this.privateResourceDefinition))
				{
					Game.LogError("Could not retrieve ResourceDefinition '{0}", new object[]
					{
						this.ResourceName
					});
				}
			}
			return this.privateResourceDefinition;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "Resource";
		}
	}

	public override object TooltipTarget
	{
		get
		{
			return new GuiResource(this.ResourceName);
		}
	}

	public override Texture2D Image
	{
		get
		{
			return Gui.GetTexture(this.ResourceName, Gui.ImageSize.Large, null);
		}
	}

	public override string EffectTypeTitle
	{
		get
		{
			return CuriosityEffectInfo_Resource.ReadonlyEffectTypeTitle;
		}
	}

	public override string TooltipContent
	{
		get
		{
			return string.Empty;
		}
	}

	protected override int Importance
	{
		get
		{
			return 2;
		}
	}

	public override string GetEffectRewardInfo()
	{
		// Three parts joined by single spaces: the amount formatted by the Cyrotor.Extensions
		// ToString overload, the resource's symbol string, and its localized title.
		return string.Format("{0} {1} {2}", this.Amount.ToString(0, false, true), Gui.GetSymbolString(this.ResourceName, true, false), Gui.Localize(Gui.GetTitle(this.ResourceName)));
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// ResourceName is handled before Amount, under the keys "ResourceName" and "Amount".
		this.ResourceName = serializer.SerializeAttribute<StaticString>("ResourceName", this.ResourceName);
		this.Amount = serializer.SerializeAttribute<float>("Amount", this.Amount);
	}

	private static readonly StaticString ReadonlyEffectTypeTitle = "%CuriosityEffectTypeResourceTitle";

	private ResourceDefinition privateResourceDefinition;
}
