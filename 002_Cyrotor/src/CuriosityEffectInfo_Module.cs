/*
 * Describes, for the UI, a curiosity effect that grants a ship module. Only the module's name is
 * serialized. The definition is fetched by that name from the ModuleDefinition database the first
 * time it is read. The image and reward text use the name directly, without resolving the
 * definition.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Serialization;
using UnityEngine;

public class CuriosityEffectInfo_Module : CuriosityEffectInfo
{
	private ModuleDefinition definition;
	private Cyrotor.StaticString name;
	private static readonly Cyrotor.StaticString ReadonlyEffectTypeTitle = "%CuriosityEffectTypeModuleTitle";

	public CuriosityEffectInfo_Module(ModuleDefinition definition)
	{
		this.Definition = definition;
	}

	protected CuriosityEffectInfo_Module() { }

	/// <summary>
	/// If the lookup fails, an error is logged and null is returned. The field stays null, so the
	/// next read tries the lookup again.
	/// </summary>
	public ModuleDefinition Definition
	{
		get
		{
			if (this.definition == null)
			{
				var database = Databases.GetDatabase<ModuleDefinition>();
				Game.AssertNotNull(database);
				if (!database.TryGetValue(name, out this.definition))
				{
					Game.LogError("Could not retrieve ModuleDefinition {0}", name);
				}
			}
			return this.definition;
		}
		private set
		{
			this.definition = value;
			this.name = value.Name;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "ShipModule";
		}
	}

	public override object TooltipTarget
	{
		get
		{
			// Builds a new GUI module from the resolved definition on every read.
			return GuiModule.Create(this.Definition);
		}
	}

	public override Texture2D Image
	{
		get
		{
			return Gui.GetTexture(this.name, Gui.ImageSize.Small, null);
		}
	}

	public override string EffectTypeTitle
	{
		get
		{
			return ReadonlyEffectTypeTitle;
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
			return 1;
		}
	}

	public override string GetEffectRewardInfo()
	{
		return Gui.GetLocalizedTitle(this.name);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		name = serializer.SerializeAttribute("Name", name);
	}
}
