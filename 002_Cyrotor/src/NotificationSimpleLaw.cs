/*
 * Notice for an activated law. Bind keeps only the law definition's name, which is also the only
 * serialized state. The Law property turns that name into a GUI law through the wrapper provider
 * on first use and caches it, and the description inserts its title. It has no map location and
 * opens in the law notification window.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using System.Runtime.CompilerServices;

public class NotificationSimpleLaw : GuiNotification
{
	private GuiLaw guiLaw;

	private StaticString lawName;

	public Senate Senate
	{
		get
		{
			// Read fresh from the player's empire on every access; nothing is cached.
			DepartmentOfDomesticAffairs departmentOfDomesticAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
			Gui.AssertNotNull(departmentOfDomesticAffairs);
			return departmentOfDomesticAffairs.Senate;
		}
	}

	public GuiLaw Law
	{
		get
		{
			// Lazy, so a notice restored from a save resolves the law from its serialized name.
			if (this.guiLaw == null)
			{
				this.guiLaw = Gui.GuiWrapperProviderService.GetGuiLaw(this.lawName);
			}
			return this.guiLaw;
		}
	}

	public override bool HasLocation
	{
		get
		{
			return false;
		}
	}

	public NotificationSimpleLaw()
	{
		base.NotificationWindow = Gui.GuiService.GetWindow<LawBaseNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventLawActivated eventLawActivated = gameEvent as EventLawActivated;
		if (eventLawActivated == null)
		{
			Game.LogError("NotificationSimpleLaw expected an EventForcedLawActivated. Got a {0}", new object[]
			{
				gameEvent.GetType()
			});
			return false;
		}
		this.lawName = eventLawActivated.LawDefinition.Name;
		return true;
	}

	public override string GetTitle()
	{
		return base.GetTitle();
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), new object[]
		{
			this.Law.Title
		});
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.lawName = serializer.SerializeElement<StaticString>("LawDefinitionName", this.lawName);
	}
}
