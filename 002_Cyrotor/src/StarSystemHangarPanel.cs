/*
 * Hangar panel: ship management panel with an added expand button.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class StarSystemHangarPanel : ShipsManagementPanel
{
	public AgeControlButton ExpandButton;
}
