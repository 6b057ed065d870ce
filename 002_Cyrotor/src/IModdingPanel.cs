/*
 * Exposes a panel's AgeTransform and the ModdingScreen it reports.
 */
using Cyrotor.Unity.Gui;

public interface IModdingPanel
{
	AgeTransform AgeTransform { get; }

	ModdingScreen ModdingScreen { get; }
}
