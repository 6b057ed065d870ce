/*
 * Describes a curiosity effect that grants ship experience of a given amount. It has no tooltip
 * target and uses a fixed small icon. Its tooltip and reward text put the formatted Value into
 * localized description and title templates keyed by ReadOnlyName. Value is its only serialized
 * state.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using UnityEngine;

public class CuriosityEffectInfo_ShipExperience : CuriosityEffectInfo
{
	public CuriosityEffectInfo_ShipExperience(float value)
	{
		this.Value = value;
	}

	protected CuriosityEffectInfo_ShipExperience()
	{
	}

	public float Value { get; private set; }

	public override bool TooltipAnchored
	{
		get
		{
			return true;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return string.Empty;
		}
	}

	public override object TooltipTarget
	{
		get
		{
			return null;
		}
	}

	public override Texture2D Image
	{
		get
		{
			return Gui.GetTexture(CuriosityEffectInfo_ShipExperience.ReadOnlyName, Gui.ImageSize.Small, null);
		}
	}

	public override string EffectTypeTitle
	{
		get
		{
			return CuriosityEffectInfo_ShipExperience.ReadonlyEffectTypeTitle;
		}
	}

	public override string TooltipContent
	{
		get
		{
			// The description here and the title in GetEffectRewardInfo both take the same
			// formatted value as their single argument.
			return Gui.Localize(Gui.GetDescription(CuriosityEffectInfo_ShipExperience.ReadOnlyName), new object[]
			{
				this.Value.ToString(0, false, true)
			});
		}
	}

	protected override int Importance
	{
		get
		{
			return 1;
		}
	}

	public override string GetEffectRewardInfo()
	{
		return Gui.Localize(Gui.GetTitle(CuriosityEffectInfo_ShipExperience.ReadOnlyName), new object[]
		{
			this.Value.ToString(0, false, true)
		});
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Value is saved under the key "Value", after the base attributes.
		this.Value = serializer.SerializeAttribute<float>("Value", this.Value);
	}

	private static readonly StaticString ReadOnlyName = "CuriosityEffectTypeShipExperience";

	private static readonly StaticString ReadonlyEffectTypeTitle = "%CuriosityEffectTypeShipExperienceTitle";
}
