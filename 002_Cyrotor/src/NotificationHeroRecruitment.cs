/*
 * Offers one empire a hero recruitment choice and stays until that choice is resolved. Bind copies
 * the choice and empire index from the gauge-filled event. Load uses that index to find the
 * empire's education department and listen for recruitments. A matching recruitment marks the
 * choice processed and dismisses the notification. Unload detaches the listener.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using UnityEngine;

public class NotificationHeroRecruitment : GuiNotification
{
	private DepartmentOfEducation departmentOfEducation;

	public int EmpireIndex { get; private set; }

	public DepartmentOfEducation.HeroChoice Choice { get; private set; }

	public bool ChoiceHasBeenProcessed { get; private set; }

	public override bool IsDismissible
	{
		get
		{
			// The notification is dismissible only if the base allows it and either the choice was
			// processed or no auto-dismiss turns remain.
			return base.IsDismissible && (this.ChoiceHasBeenProcessed || this.TurnsBeforeAutoDismiss <= 0);
		}
	}

	public NotificationHeroRecruitment()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<HeroRecruitmentNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull(game);
		// EmpireIndex must already be set, by Bind or by reading saved attributes, and must lie
		// within the game's empire array.
		Gui.Assert(this.EmpireIndex >= 0 && this.EmpireIndex < game.Empires.Length, "Invalid EmpireIndex", new object[0]);
		Empire empire = game.Empires[this.EmpireIndex];
		this.departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
		this.departmentOfEducation.HeroRecruited += new EventHandler<HeroRecruitedEventArgs>(this.DepartmentOfEducation_HeroRecruited);
		return true;
	}

	public override void Unload()
	{
		// The base unloads first. The department reference is then dropped, so a repeated Unload
		// skips the unsubscribe.
		base.Unload();
		if (this.departmentOfEducation != null)
		{
			this.departmentOfEducation.HeroRecruited -= new EventHandler<HeroRecruitedEventArgs>(this.DepartmentOfEducation_HeroRecruited);
			this.departmentOfEducation = null;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventHeroUnlockGaugeFilled eventHeroUnlockGaugeFilled = gameEvent as EventHeroUnlockGaugeFilled;
		if (eventHeroUnlockGaugeFilled == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.Choice = eventHeroUnlockGaugeFilled.Choice;
		this.EmpireIndex = eventHeroUnlockGaugeFilled.Empire.Index;
		return true;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The empire index is saved as an attribute and the choice as an element, which is all
		// that Load needs to rebuild the subscription.
		this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Choice = serializer.SerializeElement<DepartmentOfEducation.HeroChoice>("Choice", this.Choice);
	}

	private void DepartmentOfEducation_HeroRecruited(object sender, HeroRecruitedEventArgs e)
	{
		Gui.AssertNotNull(this.Choice);
		// Both the gauge index and the empire index must match, so a recruitment from another
		// gauge or another empire is ignored.
		if (this.Choice.GaugeIndex == e.GaugeIndex && this.EmpireIndex == e.EmpireIndex)
		{
			this.ChoiceHasBeenProcessed = true;
			this.Dismiss();
		}
	}
}
