/*
 * Star system cursor with an empty constructor, so it keeps StarSystemCursor's layer mask and
 * TraverseAll setting and adds no behaviour of its own.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.View;
using UnityEngine;

public class ScanStarSystemCursor : StarSystemCursor
{
	public ScanStarSystemCursor()
	{
	}
}
