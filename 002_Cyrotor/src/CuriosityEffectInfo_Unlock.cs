/*
 * Describes a curiosity effect that grants an unlock identified by name. Unlock looks the name up
 * in the UnlockDatatableElement database on the first read and caches the GuiUnlock wrapper from
 * the GUI wrapper provider. The tooltip class, tooltip target and image all come from that
 * wrapper. Only the name is serialized, and the reward text is its localized title.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class CuriosityEffectInfo_Unlock : CuriosityEffectInfo
{
	public CuriosityEffectInfo_Unlock(StaticString name)
	{
		this.name = name;
	}

	protected CuriosityEffectInfo_Unlock()
	{
	}

	public GuiUnlock Unlock
	{
		get
		{
			if (this.unlock == null)
			{
				IDatabase<UnlockDatatableElement> database = Databases.GetDatabase<UnlockDatatableElement>(false);
				Gui.AssertNotNull(database);
				UnlockDatatableElement unlockDatatableElement;
				if (!database.TryGetValue(this.name, out unlockDatatableElement))
				{
					Gui.LogError("Could not retrieve UnlockDatatableElement '{0}'", new object[]
					{
						this.name
					});
				}
				// The wrapper is requested even after a failed lookup, using whatever element the
				// out parameter holds.
				this.unlock = Gui.GuiWrapperProviderService.GetGuiUnlock(unlockDatatableElement);
			}
			return this.unlock;
		}
	}

	public override string TooltipClass
	{
		get
		{
			// The tooltip class comes from the wrapper, not a fixed string, so it follows the
			// unlock's own kind.
			return this.Unlock.TooltipClass;
		}
	}

	public override object TooltipTarget
	{
		get
		{
			return this.Unlock;
		}
	}

	public override Texture2D Image
	{
		get
		{
			return this.Unlock.GetImage(Gui.ImageSize.Large);
		}
	}

	public override string EffectTypeTitle
	{
		get
		{
			return CuriosityEffectInfo_Unlock.ReadonlyEffectTypeTitle;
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
			// 2 ties with the neighbour and resource effects for the highest Importance here.
			return 2;
		}
	}

	public override string GetEffectRewardInfo()
	{
		return Gui.GetLocalizedTitle(this.name);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.name = serializer.SerializeAttribute<StaticString>("Name", this.name);
	}

	private static readonly StaticString ReadonlyEffectTypeTitle = "%CuriosityEffectTypeUnlockTitle";

	private StaticString name;

	private GuiUnlock unlock;
}
