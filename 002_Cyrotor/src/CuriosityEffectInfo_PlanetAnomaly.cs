/*
 * Describes a curiosity effect that names an anomaly definition. That name alone drives the large
 * icon, the tooltip target and the reward text, which is the definition's title. The name is saved
 * under the key "AnomalyName".
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class CuriosityEffectInfo_PlanetAnomaly : CuriosityEffectInfo
{
	public CuriosityEffectInfo_PlanetAnomaly(StaticString anomalyDefinitionName)
	{
		this.AnomalyDefinitionName = anomalyDefinitionName;
	}

	protected CuriosityEffectInfo_PlanetAnomaly()
	{
	}

	public StaticString AnomalyDefinitionName { get; private set; }

	public override string TooltipClass
	{
		get
		{
			return "Anomaly";
		}
	}

	public override object TooltipTarget
	{
		get
		{
			// A new GuiAnomaly wrapper is built on every read of this property.
			return new GuiAnomaly(this.AnomalyDefinitionName);
		}
	}

	public override Texture2D Image
	{
		get
		{
			return Gui.GetTexture(this.AnomalyDefinitionName, Gui.ImageSize.Large, null);
		}
	}

	public override string EffectTypeTitle
	{
		get
		{
			return CuriosityEffectInfo_PlanetAnomaly.ReadonlyEffectTypeTitle;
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
			// 0 is the lowest Importance among the effect types in these files.
			return 0;
		}
	}

	public override string GetEffectRewardInfo()
	{
		return Gui.GetTitle(this.AnomalyDefinitionName);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.AnomalyDefinitionName = serializer.SerializeAttribute<StaticString>("AnomalyName", this.AnomalyDefinitionName);
	}

	private static readonly StaticString ReadonlyEffectTypeTitle = "%CuriosityEffectTypeAnomalyTitle";
}
