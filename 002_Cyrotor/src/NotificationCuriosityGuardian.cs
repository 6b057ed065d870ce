using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using UnityEngine;

/// <summary>
/// A notification that is raised when a curiosity guardian engage with a fleet.
/// </summary>
/// <remarks>
/// Special case for guardian cause global focus appear with previous one. 
/// So both become annoying, so we changed the title and description.
/// </remarks>
public class NotificationCuriosityGuardian : NotificationCuriosityFailed
{
	#region GuiNotification Members
	/// <summary>
	/// Reuses the failed notification's binding and saved state, and changes only how text is
	/// built.
	/// </summary>
	public NotificationCuriosityGuardian() : base()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	/// <summary>
	/// Gets the description of this instance to be displayed.
	/// </summary>
	/// <returns>The description of the notification.</returns>
	public override string GetDescription()
	{
		// Formats the raw description key directly rather than the parent's result, so the
		// arguments are applied once to the raw text.
		return Gui.Localize(this.GetRawDescription(), Gui.HighlightText(Gui.GetLocalizedTitle(this.CuriosityType)), Gui.HighlightText(Gui.Localize(this.CuriosityController.LocalizedName)));
	}
	/// <summary>
	/// Gets the title of this instance to be displayed.
	/// </summary>
	/// <returns>The title of the notification.</returns>
	public override string GetTitle()
	{
		// Same as the description: the raw title key is formatted with the highlighted controller
		// name.
		return Gui.Localize(this.GetRawTitle(), Gui.HighlightText(Gui.Localize(this.CuriosityController.LocalizedName)));
	}
	#endregion
}
